namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines that a trust relationship is affirmed with a TRUST priority.
    /// </summary>
    public sealed class AcceptStatement : ResolutionStatement
    {
        /// <summary>
        /// Returns 3 as the priority level of accept statements.
        /// </summary>
        protected override int Priority
        {
            // Priority 3 loses only to a reject (4) when resolutions are combined with +.
            get { return 3; }
        }

        /// <summary>
        /// Returns ObjectState.accepted as the state of this statement.
        /// </summary>
        public override ObjectState State
        {
            // An accept reports ObjectState.accepted; an intent statement holding it reports
            // strongly_accepted instead.
            get { return ObjectState.accepted; }
        }

        /// <summary>
        /// Creates a new instance of an acceptance statement with an optional argument and origin.
        /// </summary>
        public AcceptStatement(object origin = null) : base(origin)
        {
        }
    }
}
