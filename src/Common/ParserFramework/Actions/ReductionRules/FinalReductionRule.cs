/*
 * Completes the parse. When the lookahead is end of file and the stack ends with start-of-file
 * followed by one statement, both entries are replaced by that statement alone.
 */
using Common.ParserFramework.Actions.Statements;
using Common.Tokens;

namespace Common.ParserFramework.Actions.ReductionRules {
	internal class FinalReductionRule : RuleActionReductionRule {
		// StartOfFile,RuleActions
		private static readonly Predicate[] Pattern = new Predicate[]{
			PredicateFactory.ClassType(typeof(StartOfFile)),
			PredicateFactory.ClassType(typeof(Statement))
		};

		public override int Priority => 100;

		public override bool Apply(ReductionStack s, object la) {
			if (s.MatchRight(Pattern) && la is EndOfFile) {
				s.Replace(2, s.Get<Statement>(Back));
				return true;
			}

			return false;
		}
	}
}
