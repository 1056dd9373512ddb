/*
 * Holds the per-table state of one loop in a nested iteration: the table alias, the pivot chosen
 * for it, its cursor and labels, and the conditions applied at that level.
 */
using SQL2DB.LogicalSchema;
using SQL2DB.Op;
using SQL2DB.Op.Cursor;
using SQL2DB.Language.Queries.Conditions;

#pragma warning disable 0659, 1720

namespace SQL2DB.QueryPlanning;

internal abstract class Iteration
{
	protected Iteration()
	{
	}

	public ITableAlias Table { get; set; }
	public IPivot? Pivot { get; set; }
	public double EstimatedRowCount { get; set; }

	public CursorOpen? Cursor { get; set; }

	public IVariable? CounterVariable;
	public Label? ContinueLabel { get; set; }
	public Label? ScanComplete { get; set; }

	public AllCondition? BoundaryCondition { get; set; }

	public bool IsOuter => Table.JoinType == JoinType.Outer;

	public bool IsQuantified => (Table.Origin as Language.Statements.Abstract.DataStatement)?.IsQuantified ?? false;

	/// <summary>
	/// Yields null when the table's origin is not a DataStatement, so it is meaningful only when
	/// IsQuantified is true.
	/// </summary>
	public IVariable QuantificationResult => (Table.Origin as Language.Statements.Abstract.DataStatement)?.QuantificationResult!;

	public AllCondition? ApplicableConditions { get; set; }

	/// <summary>
	/// False when no pivot was chosen.
	/// </summary>
	public bool IsUnique => this.Pivot?.IsUnique ?? false;
}
