/*
 * Reduces a semicolon on top of the stack to a Stop marker, which the other rules treat as the end
 * of a rule.
 */
using System;
using Common.Tokens;
using Common.ParserFramework.Syntax.Productions;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class EndOfRuleReductionRule : SyntaxReductionRule
	{
		public override bool Apply(ReductionStack stack, object la)
		{
			if (stack.Match<Semicolon>(-1))
			{
				stack.Replace(1, new Stop());
				return true;
			}
			else
				return false;
		}
	}
}
