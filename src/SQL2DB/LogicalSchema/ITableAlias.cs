namespace SQL2DB.LogicalSchema;

/// <summary>
/// A table as a statement names it: the same table used twice has two aliases.
/// </summary>
public interface ITableAlias
{
	string Name { get; }

	ITableDefinition Table { get; }

	JoinType JoinType { get; }

	/// <summary>
	/// The statement or expression the alias stands in, if any.
	/// </summary>
	object? Origin { get; }

	/// <summary>
	/// What the statement does to the table's rows, as shown in a plan.
	/// </summary>
	string Action { get; }

	bool IsKeyUpdate { get; }

	bool RequireSpooler { get; }

	double EstimatedRowCount { get; }

	/// <summary>
	/// Whether the alias can be placed in the plan now, for example once the tables it depends
	/// on have been placed.
	/// </summary>
	bool CanSelect { get; }

	/// <summary>
	/// The query planning state of the alias; the same one on each call.
	/// </summary>
	IQueryTable GetQueryTable();

	/// <summary>
	/// Marks the alias as placed in the plan: its columns are constant for the loops inside it.
	/// </summary>
	void SetSelected();
}
