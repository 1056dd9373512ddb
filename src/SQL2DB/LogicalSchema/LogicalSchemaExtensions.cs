using System;

namespace SQL2DB.LogicalSchema;

public static class LogicalSchemaExtensions
{
	/// <summary>
	/// SQL names match without regard to case.
	/// </summary>
	public static bool MatchName(this IColumnName column, string name) => string.Equals(column.Name, name, StringComparison.OrdinalIgnoreCase);

	public static bool MatchFirstColumn(this IConstraint index, string name) => 0 < index.Columns.Count && index.Columns[0].MatchName(name);

	public static SortOrder Invert(this SortOrder order) => order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
}
