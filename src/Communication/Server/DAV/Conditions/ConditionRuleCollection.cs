/*
 * Supplies the reduction rules for the condition grammar.
 */
namespace Communication.Server.DAV.Conditions;

using System.Collections.Generic;

using Common.ParserFramework;
using Rules;

internal class ConditionRuleCollection: ReductionRuleCollection
{
    /// <summary>
    /// Ignores the stack and the lookahead and offers all seven rules on every call, in list order.
    /// Each rule checks the stack top itself and returns false when it does not match.
    /// </summary>
    public override IEnumerable<ReductionRule> Select(ReductionStack stack, object lookahead) => _rules;

    private static readonly List<ReductionRule> _rules = new([
        new CodedURLReductionRule(),
        new StateTokenReductionRule(),
        new EntityTagReductionRule(),
        new ConditionListReductionRule(),
        new NoTagListReductionRule(),
        new TaggedListReductionRule(),
        new InvertReductionRule(),
    ]);
}
