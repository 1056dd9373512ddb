namespace QUASADEX.Language.Support.Keywords
{
    using Common.ParserFramework;

    using System.Collections.Generic;

    /// <summary>
    /// This class is a collection of reduction rules for keywords.
    /// </summary>
    class KeywordParserReductionRules : ReductionRuleCollection
    {
        /// <summary>
        /// This method selects a subset of reduction rules to apply.
        /// </summary>
        /// <param name="stack">The reduction stack.</param>
        /// <param name="lookahead">The current lookahead item.</param>
        /// <returns></returns>
        public override IEnumerable<ReductionRule> Select(ReductionStack stack, object lookahead)
        {
            // order is somewhat important
            yield return new QualifierSequenceReductionRule();
            // The order decides which rule matches first when several patterns overlap. The
            // sequence rule comes first, so two qualifiers next to each other become a sequence
            // before any other rule sees them.
            yield return new KeywordItemReductionRule();
            yield return new KeywordKeywordReductionRule();
            yield return new KeywordFinalReductionRule();
            yield return new BracketReductionRule();
            // Runs last, so whitespace-separated choices are formed only after the other patterns
            // have had their chance.
            yield return new QualifierChoiceReductionRule();
        }
    }
}
