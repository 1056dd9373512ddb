/*
 * Folds Expression + Expression at the stack top into a Concat of the two operands. Both operands
 * are read before Replace runs. No lookahead is checked, so in a + b + c the part a + b becomes
 * Concat(a, b), which, being an Expression, can then fold with c.
 */
using Common.ParserFramework.Actions.Statements;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class ConcatReducationRule : RuleActionReductionRule {
		// Expression + Expression
		private static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(Expression)),
			PredicateFactory.ClassType(typeof(PlusSign)),
			PredicateFactory.ClassType(typeof(Expression))
		};

		public override bool Apply(ReductionStack s, object la) {
			if (s.MatchRight(Pattern)) {
				s.Replace(3, new Concat(
					new Expression[] {
						s.Get<Expression>(ThreeBack),
						s.Get<Expression>(Back)
					}
				));
				return true;
			}
			return false;
		}
	}
}
