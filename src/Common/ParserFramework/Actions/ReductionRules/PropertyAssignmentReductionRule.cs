using Common.ParserFramework.Actions.Statements;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class PropertyAssignmentReductionRule : RuleActionReductionRule {
		// Identifier = Expression
		static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(Identifier)),
			PredicateFactory.ClassType(typeof(EqualSign)),
			PredicateFactory.ClassType(typeof(Expression))
		};

		public override int Priority => 45;

		public override bool Apply(ReductionStack s, object la) {
			// Priority 45 puts this before ExpressionReductionRule at 50, so the assignment forms
			// before the expression alone becomes a statement; it waits while a following "+" or
			// "," can still extend the expression.
			if (!(la is PlusSign || la is CommaSeparator) && s.MatchRight(Pattern)) {
				var left = s.Get<Identifier>(ThreeBack);
				var right = s.Get<Expression>(Back);
				s.Replace(3, new PropertyAssignment(left, right));
			}
			// Returns false even after replacing the stack.
			return false;
		}
	}
}
