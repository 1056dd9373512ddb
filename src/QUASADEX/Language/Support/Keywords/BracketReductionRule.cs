namespace QUASADEX.Language.Support.Keywords
{
    using QUASADEX.Commands.Catalog;
    using Common;
    using Common.ParserFramework;
    using Common.Tokens;

    /// <summary>
    /// This rule reduces bracketed expressions into keywords.
    /// </summary>
    class BracketReductionRule : ReductionRule
    {
        /// <summary>
        /// Matches open bracket, qualifier and close bracket at the top of the stack, with the
        /// close bracket rightmost.
        /// </summary>
        static readonly Predicate[] Pattern4 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(BracketOpen)),
            PredicateFactory.ClassType(typeof(IQualifier)),
            PredicateFactory.ClassType(typeof(BracketClose))
        };

        /// <summary>
        /// This method applies the reduction pattern.
        /// </summary>
        /// <param name="s">The reduction stack.</param>
        /// <param name="la">The current lookahead token.</param>
        /// <returns>True if the rule has been applied.</returns>
        public override bool Apply(ReductionStack s, object la)
        {
            if (s.MatchRight(Pattern4))
            {
                BracketOpen bo = s.Get<BracketOpen>(-3);

                IQualifier Q = s.Get<IQualifier>(-2);
                // Only square brackets make the inner qualifier optional; any other bracket just
                // passes it through unchanged.
                if (bo is SquareBracketLeft)
                {
                    Q = new QualifierOptional(Q);
                }

                // The three items are replaced by one qualifier, so the brackets are consumed.
                s.Replace(3, Q);
                return true;
            }
            return false;
        }
    }
}
