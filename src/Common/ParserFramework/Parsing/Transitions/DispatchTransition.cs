/*
 * Transition bound to a prefix; it passes matching to DispatchApplicator together with the
 * transition's rule, and its priority is 3.
 */
using Common.ParserFramework.Syntax;

namespace Common.ParserFramework.Parsing.Transitions
{
    internal class DispatchTransition : Transition
    {
        public override int Priority => 3;

        public DispatchTransition(Prefix prefix, ProductionReductionRule rule)
            : base(prefix, rule)
        { }

        public override bool Match(object la)
        {
            return DispatchApplicator.Match(la, Rule);
        }
    }
}
