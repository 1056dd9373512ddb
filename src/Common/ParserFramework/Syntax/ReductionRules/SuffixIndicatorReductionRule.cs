/*
 * Reduces "~ name" to the definition reference itself, with the AllowSuffix qualifier that makes
 * IsSuffix report true.
 */
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class SuffixIndicatorReductionRule : SyntaxReductionRule
	{

		static readonly Predicate[] Pattern =
			new Predicate[] { PredicateFactory.ExactType(typeof(Tilde)), PredicateFactory.ClassType(typeof(DefinitionReference)) };

		public override bool Apply(ReductionStack s, object la)
		{
			if (s.MatchRight(Pattern))
			{
				DefinitionReference dr = s.Get<DefinitionReference>(-1);

				// This must be a reduction.
				dr.Qualifier = ProductionQualifier.AllowSuffix;

				s.Replace(2, dr);

				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
