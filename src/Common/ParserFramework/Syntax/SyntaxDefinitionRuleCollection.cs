/*
 * Supplies the fixed rule set for parsing syntax definitions. Select ignores the stack and
 * lookahead and returns the same array every time. The static constructor builds that array once,
 * sorted ascending by Priority.
 */
using System.Linq;
using System.Collections.Generic;
using Common.ParserFramework.Syntax.ReductionRules;

namespace Common.ParserFramework.Syntax
{
	internal class SyntaxDefinitionRuleCollection : ReductionRuleCollection
	{
		public override IEnumerable<ReductionRule> Select(ReductionStack stack, object lookahead)
		{
			return _rules;
		}

		static SyntaxDefinitionRuleCollection()
		{
			List<SyntaxReductionRule> list = new List<SyntaxReductionRule>();

			list.Add(new AlternativeReductionRule());
			list.Add(new DefinitionReductionRule());
			list.Add(new EndOfRuleReductionRule());
			list.Add(new KeywordReductionRule());
			list.Add(new LeftActionAttributionRule());
			list.Add(new OuterProductionReductionRule());
			list.Add(new ParentheseReductionRule());
			list.Add(new RightActionAttributionRule());
			list.Add(new SequenceReductionRule());
			list.Add(new SuffixIndicatorReductionRule());

			// OrderBy is a stable sort, so equal-priority rules keep the order listed above, and
			// the parentheses rule, at priority 10, comes last.
			_rules = list.OrderBy(r => r.Priority).ToArray();
		}

		private static SyntaxReductionRule[] _rules;
	}

}
