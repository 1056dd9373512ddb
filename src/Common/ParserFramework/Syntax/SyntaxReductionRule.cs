/*
 * Reduction rule with a sort priority, zero unless overridden, used to order rules.
 */
namespace Common.ParserFramework.Syntax
{
	internal abstract class SyntaxReductionRule : ReductionRule
	{
		public virtual int Priority
		{
			get { return 0; }
		}
	}
}
