using System.Collections.Generic;

namespace Common.ParserFramework
{
	/// <summary>
	/// Offers the rules that may apply to a stack for the current lookahead, in the order they are
	/// tried.
	/// </summary>
	public abstract class ReductionRuleCollection
	{
		public abstract IEnumerable<ReductionRule> Select(ReductionStack stack, object lookahead);

		public override string ToString()
		{
			return GetType().Name;
		}
	}
}
