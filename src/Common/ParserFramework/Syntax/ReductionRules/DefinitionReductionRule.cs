using System;
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;
using Common.ParserFramework.Syntax.Definitions;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class DefinitionReductionRule : SyntaxReductionRule
	{
		static readonly Predicate[] Pattern1 =
			new Predicate[] { PredicateFactory.ClassType( typeof( DefinitionReference ) ), PredicateFactory.ClassType( typeof( EqualSign) ) };

		static readonly Predicate[] Pattern2 =
			new Predicate[] { PredicateFactory.ClassType(typeof(Start)), PredicateFactory.ClassType(typeof(InternalDefinition)), PredicateFactory.ClassType( typeof( Production ) ), PredicateFactory.ClassType( typeof( Stop ) ) };

		/// <summary>
		/// Two stages: "Name =" opens a definition, and "&lt;Start&gt; definition production
		/// &lt;Stop&gt;" closes it.
		/// </summary>
		public override bool Apply(ReductionStack s, object la)
		{
			if (s.MatchRight(Pattern1))
			{
				// The definition is registered as soon as its name is seen, so later references to
				// it can be found.
				InternalDefinition definition = new InternalDefinition(s.Get<DefinitionReference>(-2));

				((SyntaxDefinitionParser)s).AddDefinition(definition);

				// The name and the equal sign are replaced by the definition itself.
				s.Replace(2, definition);

				return true;
			}
			else if (s.MatchRight(Pattern2))
			{
				// <Start> <Definition> <Production> <Stop>.
				Start start = s.Get<Start>(-4);
				InternalDefinition definition = s.Get<InternalDefinition>(-3);
				Production production = s.Get<Production>(-2);
				Stop end = s.Get<Stop>(-1);
				OuterProduction rulecandidate = new OuterProduction(start, production, end);

				// The rule is a potential rule. If it is not matched by the repository, then
				// it is no rule at all for parsing but a terminal or a production, without
				// action attributions.
				definition.SetRule(rulecandidate);

				// Pop four elements.
				s.PopRight(4);

				// Push an empty start element.
				s.Push( new Start() );

				// The new Start lets the next definition in the same text be read without any
				// extra opening token.
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
