/*
 * Removes grouping brackets around a single item. Parentheses yield the inner production
 * unchanged, square brackets wrap it in a Conditional and curly braces wrap it in a Repetition.
 * Its priority of 10 places it after the default-priority rules in the collection's ordering.
 */
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class ParentheseReductionRule : SyntaxReductionRule
	{
		public override int Priority
		{
			get { return 10; }
		}

		//
		// Pattern.
		//
		static readonly Predicate[] Pattern =
			new Predicate[] { PredicateFactory.ExactType(typeof(ParenthesisLeft)), PredicateFactory.MatchAny(), PredicateFactory.ExactType(typeof(ParenthesisRight)) };

		//
		// Pattern.
		//
		static readonly Predicate[] RepetitionPattern =
			new Predicate[] { PredicateFactory.ExactType(typeof(CurlyBracketLeft)), PredicateFactory.MatchAny(), PredicateFactory.ExactType(typeof(CurlyBracketRight)) };

		//
		// Pattern.
		//
		static readonly Predicate[] ConditionalPattern =
			new Predicate[] { PredicateFactory.ExactType(typeof(SquareBracketLeft)), PredicateFactory.MatchAny(), PredicateFactory.ExactType(typeof(SquareBracketRight)) };

		public override bool Apply(ReductionStack s, object la)
		{
			// All three patterns span three items, so a shorter stack cannot match.
			if (s.Count < 3)
				return false;

			if (s.MatchRight(Pattern))
			{
				// "( x )" reduces to x itself, so plain grouping adds no production node.
				s.Replace(3, s.Get<Production>(-2));
				
				return true;
			}
			else if (s.MatchRight(ConditionalPattern))
			{
				s.Replace(3, new Conditional( s.Get<Production>(-2))  );

				return true;
			}
			else if (s.MatchRight(RepetitionPattern))
			{
				s.Replace(3, new Repetition(s.Get<Production>(-2)));

				return true;
			}
			else
				return false;
		}
	}
}
