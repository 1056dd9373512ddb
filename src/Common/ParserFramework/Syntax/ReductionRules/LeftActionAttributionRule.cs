/*
 * Attaches a rule action that directly precedes a production to that production's before-actions,
 * then replaces the action and production pair with the production alone.
 */
using System;
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class LeftActionAttributionRule : SyntaxReductionRule
	{
		//
		// Pattern.
		//
		static readonly Predicate[] Pattern =
			new Predicate[] { PredicateFactory.ClassType(typeof(RuleAction)), PredicateFactory.ClassType(typeof(Stop)) };

		//
		// Pattern.
		//
		static readonly Predicate[] Pattern2 =
			new Predicate[] { PredicateFactory.ClassType(typeof(BracketOpen)), PredicateFactory.ClassType(typeof(RuleAction)), PredicateFactory.ClassType(typeof(Production)) };

		public override bool Apply(ReductionStack s, object la)
		{
			if (s.MatchRight(Pattern))
			{
				RuleAction action = s.Get<RuleAction>(-2);
				Production production = s.Get<Production>(-1);

				// AddActionBefore inserts at the front. For "a1 a2 P", reducing from the right
				// attaches a2 first and then puts a1 ahead of it, so the written order a1, a2 is
				// kept.
				production.AddActionBefore(action);

				s.Replace(2, production);

				return true;
			}
			else if (s.MatchRight(Pattern2))
			{
				RuleAction action = s.Get<RuleAction>(-2);
				Production production = s.Get<Production>(-1);

				production.AddActionBefore(action);
				// The open bracket is not among the two replaced items and stays on the stack.
				s.Replace(2, production);

				return true;
			}
			else
				return false;
		}
	}
}
