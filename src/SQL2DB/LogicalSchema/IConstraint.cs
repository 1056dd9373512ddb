using System.Collections.Generic;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// An index or key of a table: its columns in index order.
/// </summary>
public interface IConstraint
{
	string Name { get; }

	IReadOnlyList<IColumnName> Columns { get; }
}
