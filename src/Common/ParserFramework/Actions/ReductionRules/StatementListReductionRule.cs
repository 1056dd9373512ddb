/*
 * Merges the two statements at the stack top into one StatementList. If the lower statement is
 * already a list, the newer one is appended to it in place, so the sequence s1 s2 s3 ends as one
 * flat list of three statements.
 */
using Common.ParserFramework.Actions.Statements;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal sealed class StatementListReductionRule : RuleActionReductionRule {
		// RuleActions RuleAction
		private static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(Statement)),
			PredicateFactory.ClassType(typeof(Statement))
		};

		public override bool Apply(ReductionStack s, object la) {
			if (s.MatchRight(Pattern)) {
				var actionList = s.Get<Statement>(TwoBack);
				var action = s.Get<Statement>(Back);
				if (actionList is StatementList an) {
					an.AddStatement(action);
				}
				else {
					actionList = new StatementList(new Statement[] { actionList, action });
				}
				s.Replace(2, actionList);
			}
			return false;
		}
	}
}
