using SQL2DB.LogicalSchema;

namespace SQL2DB.Language.DQL;

/// <summary>
/// An ORDER BY entry that is a plain column of a table alias.
/// </summary>
public class OrderingColumn
{
	public OrderingColumn(OrderingValue value, IQueryColumn column)
	{
		Alias = column.Alias;
		Name = column.Name;
		Order = value.Order;
	}

	public ITableAlias Alias { get; }

	public string Name { get; }

	public SortOrder Order { get; }
}
