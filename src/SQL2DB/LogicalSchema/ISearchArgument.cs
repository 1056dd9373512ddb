using SQL2DB.QueryPlanning;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// A condition or ordering on a column that an index can serve.
/// </summary>
public interface ISearchArgument
{
	IQueryColumn Column { get; }

	ArgumentKind Kind { get; }

	bool IsConstant { get; }

	object Value { get; }

	/// <summary>
	/// The relation the argument was taken from, if any.
	/// </summary>
	object? Origin { get; }

	string ToDebugString();
}
