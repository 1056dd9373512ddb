/*
 * Holds the ORDER BY columns still to be satisfied and drops the leading ones that an index
 * already delivers in the needed order.
 */
using System.Collections.Generic;
using System.Linq;
using SQL2DB.LogicalSchema;
using SQL2DB.Language.DQL;

namespace SQL2DB.QueryPlanning;

internal class OrderingColumns
{
	private readonly List<OrderingColumn> _columns;
	public int Count => _columns.Count;

	public OrderingColumns(IEnumerable<OrderingColumn> columns)
	{
		_columns = columns.ToList();
	}

	/// <summary>
	/// Example: ORDER BY a ASC, b DESC against an index on (a ASC, b ASC) read forward removes a
	/// and stops at b, leaving Count at 1.
	/// </summary>
	public void RemoveMatches(ITableAlias stable, IConstraint sindex, CursorDirection direction)
	{
		OrderingColumn? ocolumn;
		IColumnName icolumn;
		IEnumerator<IColumnName> ecolumns = sindex.Columns.GetEnumerator();

		while (true)
		{
			ocolumn = _columns.FirstOrDefault();
			if (ocolumn == null) break;
			if (!ReferenceEquals(stable, ocolumn.Alias)) break;
			if (!ecolumns.MoveNext()) break;
			icolumn = ecolumns.Current;
			if (!icolumn.MatchName(ocolumn.Name)) break;
			var otherorder = icolumn.Order;
			otherorder = direction == CursorDirection.Reverse ? otherorder.Invert() : otherorder;
			if (otherorder != ocolumn.Order) break;
			_columns.RemoveAt(0);
		}
	}
}
