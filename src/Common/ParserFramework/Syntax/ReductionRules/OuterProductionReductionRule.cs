/*
 * Wraps a complete rule body between exact Start and Stop markers in an OuterProduction. A Start
 * followed directly by a Stop yields an OuterProduction with a null production. Subclasses of
 * Start or Stop do not match these patterns.
 */
using Common.ParserFramework.Syntax.Productions;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class OuterProductionReductionRule : SyntaxReductionRule
	{

		static readonly Predicate[] Pattern =
			new Predicate[] { PredicateFactory.ExactType(typeof(Start)), PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ExactType(typeof(Stop)) };

		static readonly Predicate[] PatternEmpty =
			new Predicate[] { PredicateFactory.ExactType(typeof(Start)), PredicateFactory.ExactType(typeof(Stop)) };

		public override bool Apply(ReductionStack s, object la)
		{
			if (s.MatchRight(Pattern))
			{
				s.Replace(3, new OuterProduction(s.Get<Start>(-3), s.Get<Production>(-2), s.Get<Stop>(-1)));
				return true;
			}
			else if (s.MatchRight(PatternEmpty))
			{
				// The empty rule: the two markers are replaced with no inner production.
				s.Replace(2, new OuterProduction(s.Get<Start>(-2), null, s.Get<Stop>(-1)));
				return true;
			}
			else
				return false;
		}
	}
}
