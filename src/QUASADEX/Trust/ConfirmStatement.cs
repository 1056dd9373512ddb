namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a statement just below accept in strength.
    /// </summary>
    public sealed class ConfirmStatement : ResolutionStatement
    {
        /// <summary>
        /// Confirm statements have a priority of 2.
        /// </summary>
        protected override int Priority
        {
            // With priority 2, a confirm beats an indifferent statement (1) but loses to accept
            // (3) and reject (4). State is not overridden and stays unspecified.
            get { return 2; }
        }

        /// <summary>
        /// Creates a new confirm statement with an origin.
        /// </summary>
        public ConfirmStatement(object origin)
            : base(origin)
        {
        }
    }
}
