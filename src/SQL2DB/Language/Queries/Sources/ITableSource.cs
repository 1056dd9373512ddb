namespace SQL2DB.Language.Queries.Sources;

/// <summary>
/// A source of rows of a query, for example a join, with the conditions it brings.
/// </summary>
public interface ITableSource
{
	/// <summary>
	/// The source's conditions, for example its join condition; null when it has none.
	/// </summary>
	Bucket? GetConditions();
}
