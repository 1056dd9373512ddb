using System.Collections.Generic;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// An index of a table together with the search arguments that bind its leading columns.
/// </summary>
public interface IPivot
{
	IConstraint Index { get; }

	ITableAlias Table { get; }

	IEnumerable<object> Values { get; }

	double Selectivity { get; }

	bool IsUnique { get; }

	IEnumerable<ISearchArgument> SearchArguments { get; }

	CursorDirection Direction { get; set; }

	string ToDebugString();
}
