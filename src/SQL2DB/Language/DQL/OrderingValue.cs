using SQL2DB.LogicalSchema;

namespace SQL2DB.Language.DQL;

/// <summary>
/// One entry of an ORDER BY: an expression and its order.
/// </summary>
public class OrderingValue : Bucket
{
	public OrderingValue(Bucket expression, SortOrder order)
	{
		Expression = expression;
		Order = order;
	}

	public Bucket Expression { get; }

	public SortOrder Order { get; }

	public override string GetReparseableString() => Expression.GetReparseableString() + (Order == SortOrder.Descending ? " DESC" : " ASC");
}
