/*
 * Reduces $ references. A $ followed by a number becomes a TokenValue of that number, so $2 gives
 * TokenValue(2). A lone $ becomes TokenValue(0), but it waits while the lookahead is a Number so
 * that the numbered form can build instead.
 */
using Common.ParserFramework.Actions.Statements;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class TokenValueReductionRule : RuleActionReductionRule {
		// $
		private static readonly Predicate[] Pattern1 = new Predicate[]{
			PredicateFactory.ClassType(typeof(Dollar))
		};
		private static readonly Predicate Trigger1 = t => !(t is Number);
		// $N
		private static readonly Predicate[] Pattern2 = new Predicate[]{
			PredicateFactory.ClassType(typeof(Dollar)),
			PredicateFactory.ClassType(typeof(Number))
		};

		public override bool Apply(ReductionStack s, object la) {
			if (Trigger1(la) && s.MatchRight(Pattern1)) {
				s.Replace(1, new TokenValue(0));
				return true;
			}
			else if (s.MatchRight(Pattern2)) {
				// int.Parse throws when the number token's text is not a valid int.
				s.Replace(2, new TokenValue(int.Parse(s.Get<Token>(Back).Value)));
				return true;
			}
			else {
				return false;
			}
		}
	}
}
