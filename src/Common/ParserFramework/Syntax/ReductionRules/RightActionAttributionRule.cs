using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	/// <summary>
	/// Attaches a rule action that follows a production to that production's after-actions. The
	/// two-item form reduces only when the lookahead is a bracket, semicolon or vertical bar, so
	/// the action ends the segment. The three-item form handles an action sitting between two
	/// productions. It attaches the action to the left production and keeps the right production on
	/// the stack.
	/// </summary>
	class RightActionAttributionRule : SyntaxReductionRule
	{
		//
		// Pattern.
		//
		static readonly Predicate[] Pattern =
			new Predicate[] { PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ClassType(typeof(RuleAction)) };

		//
		// Pattern.
		//
		static readonly Predicate[] Pattern2 =
			new Predicate[] { PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ClassType(typeof(RuleAction)), PredicateFactory.ClassType(typeof(Production)) };

		//
		// Pattern.
		//
		static readonly Predicate Trigger =
			PredicateFactory.ClassTypes(typeof(BracketClose), typeof(BracketOpen), typeof(Semicolon), typeof(VerticalBar));

		public override bool Apply(ReductionStack s, object la)
		{
			if (Trigger(la) && s.MatchRight(Pattern))
			{
				Production p = s.Get<Production>(-2);
				RuleAction a = s.Get<RuleAction>(-1);

				// AddActionAfter appends, so later actions run after earlier ones.
				p.AddActionAfter(a);

				s.Replace(2, p);

				return true;
			}
			else
			{
				if (s.MatchRight(Pattern2))
				{
					// When the trailing production is a Stop, this rule leaves the stack
					// unchanged.
					if (!s.Match<Stop>(-1))
					{
						Production p2 = s.Get<Production>(-1);
						Production p = s.Get<Production>(-3);
						RuleAction a = s.Get<RuleAction>(-2);

						p.AddActionAfter(a);

						// Three items become p, then p2 is pushed back, so the net effect is
						// removing the action.
						s.Replace(3, p);
						s.Push(p2);

						return true;
					}
				}

				return false;
			}
		}
	}
}
