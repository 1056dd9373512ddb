using System.Collections.Generic;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// A table of a schema with its indexes; the primary key is one of them.
/// </summary>
public interface ITableDefinition
{
	IEnumerable<IConstraint> Indexes { get; }

	IConstraint PrimaryKey { get; }
}
