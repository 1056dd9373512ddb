/*
 * Supplies the fixed rule set used to reduce rule-action text. The static constructor creates one
 * instance of each rule and sorts them by ascending Priority. OrderBy is stable, so rules with
 * equal priority keep the order in which they were added.
 */
using System.Collections.Generic;
using System.Linq;
using Common.ParserFramework.Actions.ReductionRules;

namespace Common.ParserFramework.Actions {
	internal class RuleActionRuleCollection : ReductionRuleCollection {
		private static readonly RuleActionReductionRule[] _rules;

		static RuleActionRuleCollection() {
			var values = new List<RuleActionReductionRule>();
			values.Add(new CallReductionRule());
			values.Add(new ConcatReducationRule());
			values.Add(new ConstantReductionRule());
			values.Add(new ExpressionReductionRule());
			values.Add(new FinalReductionRule());
			values.Add(new PropertyAssignmentReductionRule());
			values.Add(new StatementListReductionRule());
			values.Add(new TokenValueReductionRule());
			values.Add(new ValueListReductionRule());
			_rules = values.OrderBy((r) => r.Priority).ToArray();
		}

		/// <summary>
		/// Returns the same sorted array whatever the stack or lookahead.
		/// </summary>
		public override IEnumerable<ReductionRule> Select(ReductionStack stack, object lookahead) =>
			_rules;
	}
}
