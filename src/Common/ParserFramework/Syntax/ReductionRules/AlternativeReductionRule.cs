using System;
using System.Linq;
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	/// <summary>
	/// The alternative reduction rule takes a sequence of reductions separated by VerticalBar
	/// (|) symbols, forming reduction patterns. These are expressions from an abstract
	/// definition to production definitions. These can be concretized with the specific
	/// call - for use in a specific grammar.
	/// </summary>
	/// <remarks>The rule mandates special formation of the right parts as
	/// the combination of definitions that combine using a type system (when a rule is
	/// written, an abstract grammar can be arranged with a type system). Each type corresponds
	/// to the return value of the implemented rules that use it. To avoid repetitions in
	/// syntax definition language, a type relationship will be specifiable in the definition
	/// itself.
	/// 
	/// An abstract expression form of the parser production: one that returns a type and 
	/// requires the matching rules to be provided by a syntax definition - an XML file with
	/// the rules in them.
	/// 
	/// The patterns of position symbols map the type symbols (non-reductions, directly) to 
	/// the right hand side. No direct transition into the Production rules is expressed here.
	/// 
	/// </remarks>
	class AlternativeReductionRule : SyntaxReductionRule
	{
		/// <summary>
		/// Used to determine rule application on completed alternatives, stopping at syntax
		/// categories that cause termination of rules altogether (like EndOfFile, BracketClose, 
		/// Semicolon or VerticalBar). 
		/// </summary>
		static readonly Predicate Trigger =
			PredicateFactory.ClassTypes(typeof(EndOfFile), typeof(BracketClose), typeof(Semicolon), typeof(VerticalBar));

		/// <summary>
		/// Reducing <Production> | <Production>.
		/// </summary>
		static readonly Predicate[] Pattern1 =
			new Predicate[] { PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ExactType(typeof(VerticalBar)), PredicateFactory.ClassType(typeof(Production)) };

		/// <summary>
		/// Reducing <Production> | <Production> <Stop>.
		/// </summary>
		static readonly Predicate[] Pattern2 =
			new Predicate[] { PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ExactType(typeof(VerticalBar)), PredicateFactory.ClassType(typeof(Production)), PredicateFactory.ClassType(typeof(Stop)) };

		/// <summary>
		/// Pattern1 is reduced only when the lookahead ends the alternative. This keeps "a | b c"
		/// from folding to "(a | b) c" before the sequence is built.
		/// </summary>
		public override bool Apply(ReductionStack s, object la)
		{
			if (Trigger(la) && s.MatchRight(Pattern1))
			{
				// Three items (left, bar, right) become one alternative. Combine flattens nested
				// alternatives, so "a | b | c" yields one list of three rather than a tree.
				s.Replace(3, Alternative.Combine(s.Get<Production>(-3), s.Get<Production>(-1)));

				return true;
			}
			else if (s.MatchRight(Pattern2))
			{
				// The stop is saved first because Replace removes it together with the alternative
				// parts.
				Stop stop = s.Get<Stop>(-1);

				s.Replace(4, Alternative.Combine(s.Get<Production>(-4), s.Get<Production>(-2)));
				// The stop is pushed back so that the outer rule can still close the definition
				// with it.
				s.Push(stop);

				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
