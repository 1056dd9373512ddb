/*
 * Reduces a call at the top of the reduction stack into one Call node: an identifier, parentheses
 * and an optional argument expression. The four-entry form with an argument is tried first, then
 * the three-entry empty form. Returning false means neither form matched and the stack is
 * untouched.
 */
using Common.ParserFramework.Actions.Expressions;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class CallReductionRule : RuleActionReductionRule {
		// Identifier ( ArgumentExpression )
		private static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(Identifier)),
			PredicateFactory.ClassType(typeof(ParenthesisLeft)),
			PredicateFactory.ClassType(typeof(Expression)),
			PredicateFactory.ClassType(typeof(ParenthesisRight))
		};
		// Identifier ( )
		private static readonly Predicate[] PatternParameterless = new Predicate[]{
			PredicateFactory.ClassType(typeof(Identifier)),
			PredicateFactory.ClassType(typeof(ParenthesisLeft)),
			PredicateFactory.ClassType(typeof(ParenthesisRight))
		};

		public override bool Apply(ReductionStack s, object la) {
			if (s.MatchRight(Pattern)) {
				// Offset -4 reaches the Identifier, the first of the four matched entries, so it
				// is read before all four are replaced.
				var name = s.Get<Identifier>(-4);
				var arguments = s.Get<Expression>(TwoBack);
				s.Replace(4, new Call(name, arguments));
				return true;
			}
			else if (s.MatchRight(PatternParameterless)) {
				var name = s.Get<Identifier>(ThreeBack);
				s.Replace(3, new Call(name));
				return true;
			}

			return false;
		}
	}
}
