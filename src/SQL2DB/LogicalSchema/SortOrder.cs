namespace SQL2DB.LogicalSchema;

/// <summary>
/// The order of an index column or of an ORDER BY entry.
/// </summary>
public enum SortOrder
{
	Ascending,
	Descending,
}
