/*
 * Abstract base for the rule-action parser's reduction rules, adding a priority that defaults to
 * zero.
 */
using Common.Tokens;

namespace Common.ParserFramework.Actions
{
    internal abstract class RuleActionReductionRule : ReductionRule
    {
        public virtual int Priority => 0;

        protected RuleActionReductionRule()
        {
        }
    }
}
