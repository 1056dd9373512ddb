/*
 * Base for query plan steps chained backwards through PreviousStep; Step returns the nearest step
 * of a given type, starting from this one, and variable allocation runs down the whole chain.
 */
using SQL2DB.Language;

namespace SQL2DB.QueryPlanning;

internal abstract class Plan : Bucket
{
	public abstract Plan? PreviousStep { get; }

	public abstract string ToDebugString();

	public T? Step<T>() where T : Plan
	{
		T? found = null;
		Plan? item = this;
		do
		{
			if (item is T typed)
			{
				found = typed;
				break;
			}
			item = item.PreviousStep;

		} while (item != null);
		return found;
	}

	public override void AllocateVariables(StatementContext context)
	{
		base.AllocateVariables(context);
		PreviousStep?.AllocateVariables(context);
	}
}
