/*
 * Collects the search arguments for one table alias and turns them into index pivots: each
 * constant argument seeds a pivot for every index it leads, then repeated passes extend those
 * pivots along the index columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using SQL2DB.Diagnostics;
using SQL2DB.Language;
using SQL2DB.Language.Relations;
using SQL2DB.LogicalSchema;
using SQL2DB.Extensions;

namespace SQL2DB.QueryPlanning;

internal class QueryTable : IQueryTable
{
	private List<ISearchArgument> _searcharguments;

	#region IQueryTable Members

	public IEnumerable<ISearchArgument> SearchArguments => _searcharguments;

	public ITableAlias Alias { get; }
	#endregion
	public QueryTable(ITableAlias table)
	{
		Alias = table ?? throw new ArgumentNullException(nameof(table));
		_searcharguments = new List<ISearchArgument>();
	}

	#region Overridden Members

	public override string ToString() => GetType().Name + "(" + Alias?.ToString() + ")";

	#endregion

	public void AddSearchArgument(ISearchArgument sarg)
	{
		_searcharguments.Add(sarg);
	}

	public IEnumerable<IPivot> GetPivots()
	{
		var pivots = new List<Pivot>();
		RuntimeChecking.Check(Alias.CanSelect);

		// constants first
		var sargs = SearchArguments.Where(s => s.IsConstant);
		foreach (var sarg in sargs)
		{
			foreach (var index in Alias.Table.Indexes.Where(e => e.MatchFirstColumn(sarg.Column.Name)))
			{
				var icolumn = index.Columns[0];
				var pivot = new Pivot(sarg, index);
				var kind = pivot.Direction;
				// A bound argument must agree with the order of the index's first column;
				// GetCursorDirection chooses the direction, and an index it rejects gets no pivot.
				if (sarg.Kind is BoundArgument)
				{
					if (sarg.Kind.GetCursorDirection(ref kind, icolumn.Order))
					{
						pivot.Direction = kind;
						pivots.Add(pivot);
					}
				}
				else
				{
					pivots.Add(pivot);
				}
			}
		}

		// dependant expressions
		for (var more = true; more;)
		{
			// Each pass tries every constant argument on every pivot and repeats while any pivot
			// grew; the loop ends because a pivot stops accepting arguments once all its index
			// columns are bound.
			more = false;
			foreach (var sarg in sargs)
			{
				foreach (var pivot in pivots)
				{
					var icolumn = pivot.GetNextIndexColumn(sarg);
					if (icolumn == null) continue;
					if (sarg.Kind is BoundArgument)
					{
						var direction = pivot.Direction;
						// An argument whose bound conflicts with the direction already chosen is
						// skipped, and the pivot stays unchanged.
						if (!sarg.Kind.GetCursorDirection(ref direction, icolumn.Order)) continue;
						pivot.Direction = direction;
					}
					pivot.AddNextColumn(sarg);
					more = true;
				}
			}
		}
		return pivots;
	}
}
