/*
 * Turns an expression at the stack top into an ExpressionStatement only when the lookahead is a
 * semicolon or end of file. With any other lookahead it returns false, so the expression can still
 * be extended first.
 */
using System;
using Common.ParserFramework.Actions.Statements;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class ExpressionReductionRule : RuleActionReductionRule {
		// Expression 
		private static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(Expression))
		};
		private static readonly Predicate Trigger =
			PredicateFactory.ClassTypes(new Type[] { typeof(Semicolon), typeof(EndOfFile) });

		public override int Priority => 50;

		public override bool Apply(ReductionStack s, object la) {
			if (Trigger(la) && s.MatchRight(Pattern)) {
				s.Replace(1, new ExpressionStatement(s.Get<Expression>(Back)));
				return true;
			}

			return false;
		}
	}
}
