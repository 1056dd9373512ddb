using SQL2DB.Language;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// A column of a table alias as an expression of a statement.
/// </summary>
public interface IQueryColumn
{
	string Name { get; }

	ITableAlias Alias { get; }

	/// <summary>
	/// The value the column is bound to outside the statement, for example an outer reference;
	/// null when it has none.
	/// </summary>
	Bucket? StaticConstant { get; }
}
