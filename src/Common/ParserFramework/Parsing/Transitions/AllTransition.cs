/*
 * Transition that matches any lookahead, including null, with priority 4.
 */
namespace Common.ParserFramework.Parsing.Transitions
{
    internal class AllTransition : Transition
    {
        public override int Priority => 4;

        public AllTransition(ProductionReductionRule rule)
            : base(rule)
        { }

        public override bool Match(object la) => true;
    }
}
