namespace QUASADEX.Language.Support.Keywords
{
    using QUASADEX.Commands.Catalog;
    using Common;
    using Common.ParserFramework;
    using Common.Tokens;


    /// <summary>
    /// This reduces the keyword to a value.
    /// </summary>
    class KeywordFinalReductionRule : ReductionRule
    {
        static readonly Predicate[] Pattern1 = new Predicate[]
        {
            PredicateFactory.ClassType(typeof(StartOfFile)),
            PredicateFactory.ClassType(typeof(IQualifier))
        };

        /// <summary>
        /// This method applies the reduction pattern.
        /// </summary>
        /// <param name="s">The reduction stack.</param>
        /// <param name="la">The current lookahead token.</param>
        /// <returns>True if the rule has been applied.</returns>
        public override bool Apply(ReductionStack s, object la)
        {
            // Reduces only at end of input, with exactly start marker and qualifier left. Anything
            // else blocks the final reduction.
            if (la is EndOfFile && s.MatchRight(Pattern1))
            {
                // Drops the start marker and leaves the bare qualifier as the result.
                s.Replace(2, s.Get<IQualifier>(-1));

                return true;
            }
            return false;
        }
    }
}
