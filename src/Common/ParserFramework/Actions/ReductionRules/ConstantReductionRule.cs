/*
 * Wraps a quoted-string or number token at the stack top in a Constant expression. Any other
 * token, or an empty stack, leaves the stack unchanged.
 */
using Common.ParserFramework.Actions.Statements;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class ConstantReductionRule : RuleActionReductionRule {
		public override int Priority => 10;

		public override bool Apply(ReductionStack s, object la) {
			if (s.Count > 0 && s.Match<Token>(Back)) {
				var token = s.Get<Token>(Back);
				if (token is QuotedString || token is Number) {
					s.Replace(1, new Constant(token));
					return true;
				}
			}
			return false;
		}
	}
}
