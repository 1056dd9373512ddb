/*
 * Describes one candidate index access on a table: the search arguments that bind the index's
 * leading columns in order, the cursor direction and a computed selectivity. QueryTable creates
 * pivots and extends them one column at a time.
 */
using SQL2DB.LogicalSchema;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;

namespace SQL2DB.QueryPlanning;

internal class Pivot : IPivot
{
	private readonly List<ISearchArgument> _arglist = new List<ISearchArgument>();

	#region IPivot Members

	public IConstraint Index { get; }
	public ITableAlias Table { get; }

	public IEnumerable<object> Values => _arglist.Select(a => a.Value);

	public double Selectivity => ComputeSelectivity();

	public bool IsUnique => GetIsUnique();

	public IEnumerable<ISearchArgument> SearchArguments => _arglist;

	public CursorDirection Direction { get; set; }

	public int ColumnCount => _arglist.Count;

	public int OrderMatch { get; set; }
	#endregion
	public Pivot(ISearchArgument sarg, IConstraint index)
	{
		Table = sarg.Column.Alias;
		Index = index;
		_arglist.Add(sarg);
	}

	public string ToDebugString()
	{
		var buffer = new StringBuilder();
		buffer.AppendFormat(" {0,10:0.00000}", Selectivity);
		buffer.AppendFormat(" {0,-10}", Table.Name.SQLIDQuote());
		buffer.AppendFormat(" {0,-10}", Index.Name.SQLIDQuote());
		buffer.AppendFormat(" {0,3}", ColumnCount);
		buffer.AppendFormat(" {0,-16}", Direction);
		buffer.AppendFormat(" ({0})", _arglist.ToSeparatorList());
		buffer.AppendFormat(" ({0})", Values.ToSeparatorList(", "));
		return buffer.ToString();
	}

	/// <summary>
	/// Returns the index column that follows those already bound, but only if its name matches the
	/// argument's column; returns null once the index is fully bound or when the name differs.
	/// </summary>
	public IColumnName? GetNextIndexColumn(ISearchArgument sarg)
	{
		IColumnName? icolumn = null;
		if (_arglist.Count < Index.Columns.Count)
		{
			var entry = Index.Columns[_arglist.Count];
			if (entry.MatchName(sarg.Column.Name))
			{
				icolumn = entry;
			}
		}
		return icolumn;
	}

	public void AddNextColumn(ISearchArgument sarg)
	{
		_arglist.Add(sarg);
	}

	public void SetOrderMatch(int matchcount)
	{
		OrderMatch = matchcount;
	}

	#region Implementation

	/// <summary>
	/// A pivot is unique only when all index columns are bound and every binding is a key argument.
	/// </summary>
	private bool GetIsUnique()
	{
		return _arglist.Count == Index.Columns.Count && _arglist.All(e => e.Kind is KeyArgument);
	}

	/// <summary>
	/// Starts at 1, adds each argument's factor scaled by its share of the index, then adds 0.1 per
	/// matched ordering column plus 0.1; a 2-column index with one argument of factor 0.8 and
	/// OrderMatch 0 gives 1 + 0.4 + 0.1 = 1.5.
	/// </summary>
	private double ComputeSelectivity()
	{
		var selectivity = 1.0;
		var columnfactor = 1.0 / Index.Columns.Count;
		foreach (var sarg in _arglist)
		{
			selectivity += sarg.Kind.SelectivityFactor * columnfactor;
		}
		selectivity += (1 + OrderMatch) * 0.1;
		return selectivity;
	}

	#endregion
}
