namespace SQL2DB.LogicalSchema;

/// <summary>
/// A column of an index or key, with its order.
/// </summary>
public interface IColumnName
{
	string Name { get; }

	SortOrder Order { get; }
}
