/*
 * Combines two adjacent productions into a Sequence. When the lookahead ends a segment, the top
 * two items are joined, unless either is a Delimiter or Definition. Otherwise, a Production,
 * Production, Stop run is joined below the Stop, and the Stop is pushed back.
 */
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class SequenceReductionRule : SyntaxReductionRule
	{

		//
		// Pattern.
		//
		static readonly Predicate[] Pattern =
			new Predicate[] { PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ClassType(typeof(Stop)) };

		//
		// Pattern.
		//
		static readonly Predicate Trigger =
			PredicateFactory.ClassTypes( typeof(EndOfFile), typeof(BracketClose), typeof(BracketOpen), typeof(Semicolon), typeof(VerticalBar));

		static readonly Predicate Inhibit = PredicateFactory.ClassTypes(typeof(Delimiter), typeof(Definition));

		public override bool Apply(ReductionStack s, object la)
		{
			Production x, y;
			if (Trigger(la) && s.TryGet<Production>(-2, out x) && s.TryGet<Production>(-1, out y))
			{
				// Delimiters and definitions are not joined into sequences.
				if (!Inhibit(x) && !Inhibit(y))
				{
					s.Replace(2, new Sequence(x, y));
					return true;
				}
			}

			if (s.MatchRight(Pattern))
			{
				// <ProductionR> <ProductionX> <Stop>
				Stop stop = s.Get<Stop>(-1);
				x = s.Get<Production>(-3);
				y = s.Get<Production>(-2);

				// The three items become one Sequence, and the Stop is then restored on top.
				s.Replace(3, new Sequence(x, y));	// Pop 2 elements, push one.
				s.Push(stop);

				return true;
			}
			else
				return false;
		}
	}
}
