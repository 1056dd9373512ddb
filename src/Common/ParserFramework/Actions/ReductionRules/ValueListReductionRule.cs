/*
 * Folds Expression , Expression at the stack top into a ValueList, growing an existing list in
 * place rather than nesting lists.
 */
using Common.ParserFramework.Actions.Expressions;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class ValueListReductionRule : RuleActionReductionRule {
		// Expression , Expression
		private static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(Expression)),
			PredicateFactory.ClassType(typeof(CommaSeparator)),
			PredicateFactory.ClassType(typeof(Expression))
		};

		public override bool Apply(ReductionStack s, object la) {
			// Waits while a following "+" can still extend the last value.
			if (!(la is PlusSign) && s.MatchRight(Pattern)) {
				var left = s.Get<Expression>(ThreeBack);
				var right = s.Get<Expression>(Back);
				// For a, b, c the first fold builds ValueList(a, b); the second fold finds that
				// list on the left and appends c to it.
				if (left is ValueList vl) {
					vl.AddValue(right);
				}
				else {
					left = new ValueList(new Expression[] { left, right });
				}
				s.Replace(3, left);
				return true;
			}
			return false;
		}
	}
}
