namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines an indifferent trust resolution statement that can be combined with other
    /// resolution statements to track argument information.
    /// </summary>
    public sealed class IndifferentStatement : ResolutionStatement
    {
        /// <summary>
        /// Creates an indifferent statement without an origin.
        /// </summary>
        public IndifferentStatement()
            : base(null)
        {
        }

        /// <summary>
        /// Indifferent statements have a priority of 1.
        /// </summary>
        protected override int Priority
        {
            // The lowest priority, so combining with any other resolution keeps the other one
            // while still merging the arguments.
            get { return 1; }
        }

    }
}
