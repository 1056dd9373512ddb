/*
 * Chooses the table access order and index for a query and builds the resulting Plan. The With
 * methods collect tables, sources, conditions, grouping and ordering. Reading Plan then evaluates
 * the lazy values in a chain: the plan reads Tables, which reads SearchArguments and attaches each
 * argument to its column's query table, and it reads Condition. A greedy loop picks, among the
 * tables that can be selected, the pivot with the highest selectivity. The plan is then wrapped in
 * aggregation and sorting when they are still needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Common;

using SQL2DB.Diagnostics;
using SQL2DB.Extensions;
using SQL2DB.Language;
using SQL2DB.Language.Abstract;
using SQL2DB.Language.DQL;
using SQL2DB.Language.Queries.Conditions;
using SQL2DB.Language.Queries.Sources;
using SQL2DB.LogicalSchema;
using SQL2DB.LogicalSchema.Operators;
using SQL2DB.QueryPlanning.Plans;

namespace SQL2DB.QueryPlanning;

internal class IndexSelector4197
{
	private Lazy<Plan> _plan;
	private Lazy<IQueryTable[]> _tables;
	private Lazy<ISearchArgument[]> _searcharguments;
	private readonly List<ITableAlias> _giventables;
	private readonly AllCondition _givenconditions;
	private Lazy<OrderingColumns> _orderingcolumns;
	private readonly List<ITableSource> _sources;
	private Lazy<bool> _isgroupingrequired;
	protected AllCondition Condition => _condition.Value;
	private Lazy<AllCondition> _condition;
	private OrderingExpression? _ordering;
	private GroupingExpression? _grouping;

	
	protected bool IsGroupingRequired => _isgroupingrequired.Value;

	/// <summary>
	/// If the sort is driven by an index the sort 
	/// columns will have been removed from the 
	/// ordering.
	/// </summary>
	protected bool IsSortingRequired => 0 < this.OrderingColumns.Count || (_ordering != null && _ordering.Cast<OrderingValue>().Any(v => v.Expression is not IQueryColumn));

	public Plan Plan => _plan.Value;

	protected ISearchArgument[] SearchArguments => _searcharguments.Value;

	protected IQueryTable[] Tables => _tables.Value;

	protected OrderingColumns OrderingColumns => _orderingcolumns.Value;

	public IndexSelector4197()
	{
		_giventables = new List<ITableAlias>();
		// Starts empty; the null cast selects the bucket-list constructor overload.
		_givenconditions = new AllCondition((IEnumerable<Bucket>?)null);
		_sources = new List<ITableSource>();
		// Creates the lazy values so that Plan and the other properties can be read even before
		// any With call.
		Invalidate();
	}

	protected bool ShowPivots => Common.ClassTrace.IsTraceEnabled(typeof(QueryPivotsTraceFlag));

	/// <summary>
	/// Calls to this overload are removed, together with their argument expressions, unless VERBOSE
	/// is defined.
	/// </summary>
	[Conditional("VERBOSE")]
	protected void Trace(string message, params object[] data)
	{
		Log.CreateDebug().WithHeader("[{0,-30}] {1}", this.GetType().Name, message).WithData(data).Submit();
	}

	
	/// <summary>
	/// Compiled in only when DEBUG is defined; the flag lets callers gate output on a trace switch
	/// such as ShowPivots.
	/// </summary>
	[Conditional("DEBUG")]
	protected void Trace(bool condition, string message, params object[] data)
	{
		if (condition)
		{
			Log.CreateDebug().WithHeader("[{0,-30}] {1}", this.GetType().Name, message).WithData(data).Submit();
		}
	}

	public IndexSelector4197 WithTables(IEnumerable<ITableAlias> tables)
	{
		_giventables.AddRange(tables);
		// Resets every lazy value, so a later read of Plan re-runs each Validate method on the
		// enlarged input.
		Invalidate();
		return this;
	}

	public IndexSelector4197 WithSources(IEnumerable<ITableSource> sources)
	{
		_sources.AddRange(sources);
		Invalidate();
		return this;
	}

	public IndexSelector4197 WithCondition(Bucket? condition)
	{
		// Unlike WithTables, this does not reset the lazy values; the relation takes part only if
		// it is added before Condition or SearchArguments is first read.
		if (condition != null) _givenconditions.AddRelation(condition);
		
		return this;
	}

	public IndexSelector4197 WithGrouping(GroupingExpression? argument)
	{
		_grouping = argument;
		return this;
	}

	public IndexSelector4197 WithOrdering(OrderingExpression? argument)
	{
		_ordering = argument;
		return this;
	}

	private void Invalidate()
	{
		// Each factory runs once, on first read; dependencies between them are resolved through
		// the properties they read, not by the order of these lines.
		_plan = new Lazy<Plan>(ValidatePlan);
		_tables = new Lazy<IQueryTable[]>(ValidateTables);
		_condition = new Lazy<AllCondition>(ValidateCondition);
		_searcharguments = new Lazy<ISearchArgument[]>(ValidateSearchArguments);
		_orderingcolumns = new Lazy<OrderingColumns>(ValidateOrderingColumns);
		_isgroupingrequired = new Lazy<bool>(ValidateIsGroupingRequired);
	}

	private ISearchArgument[] ValidateSearchArguments()
	{
		List<ISearchArgument> searchargumentlist;
		// Search arguments come from the given conditions first, then the ordering, then every
		// source that can supply them.
		IEnumerable<ISearchArgumentSource> source = new ISearchArgumentSource[] { _givenconditions };

		if (_ordering != null && 0 < _ordering.Count)
		{
			source = source.Append(_ordering);
		}

		source = source.Concat(_sources.OfType<ISearchArgumentSource>());
			
		searchargumentlist = source.SelectMany(s => s.QuerySearchArguments()).ToList();

		// Maps each ordered column to its ordering kind; ToDictionary throws if two ordering
		// arguments name the same column.
		var ordering = searchargumentlist.Where(a => a.Kind is OrderingArgumentKind).ToDictionary(a => a.Column, a => (OrderingArgumentKind)a.Kind);

		foreach (var argument in searchargumentlist)
		{
			if (argument.Kind is BoundArgument b)
			{
				if (ordering.TryGetValue(argument.Column, out var o))
				{
					// A lower bound matches ascending and an upper bound matches descending; for
					// example, HP > 8 with ORDER BY HP ASC sets this to true and adds 0.001 to the
					// bound's SelectivityFactor. Bounds on columns without an ordering keep their
					// current value.
					b.MatchesOrdering = (b is LowerBoundArgument && o is AscendingOrderingArgument) || (b is UpperBoundArgument && o is DescendingOrderingArgument);
				}
			}
		}

		this.Trace(this.ShowPivots, "M4198-03: index selector found " + searchargumentlist.Count + " search argument(s):", searchargumentlist.Select(e => e.ToDebugString()).ToSeparatorList("\n"), source.OfType<Bucket>().Select(b => b.GetType().Name + ": " + b.ToSQL()).ToSeparatorList("\n"));

		return searchargumentlist.ToArray();
	}

	private IQueryTable[] ValidateTables()
	{
		var result = new List<IQueryTable>();

		// Attaches each search argument to the query table of its column's alias before any table
		// is returned to the planner.
		foreach (var argument in this.SearchArguments)
		{
			argument.Column.Alias.GetQueryTable().AddSearchArgument(argument);
		}

		// The result holds only the given tables, in the order given; tables reached only through
		// search arguments are not added.
		foreach (var table in _giventables)
		{
			result.Add(table.GetQueryTable());
		}
			
		return result.ToArray();
	}

	private AllCondition ValidateCondition()
	{
		AllCondition result;
		
		// Copies the given conditions, then adds the conditions of each source.
		result = new AllCondition(_givenconditions);

		foreach (var condition in _sources.Select(s => s.GetConditions()))
		{
			result.AddCondition(condition);
		}

		return result;
	}

	private bool ValidateIsGroupingRequired()
	{
		var isgroupingrequired = false;

		if(_grouping != null)
		{
			isgroupingrequired = true;
		}

		return isgroupingrequired;
	}

	private OrderingColumns ValidateOrderingColumns()
	{
		var columns = new List<OrderingColumn>();

		if(_ordering != null)
		{
			foreach(OrderingValue v in _ordering)
			{
				// A single non-column expression empties the list, so ORDER BY A, B+1 yields no
				// ordering columns; IsSortingRequired still sees the expression and keeps the
				// sort.
				if(v.Expression is IQueryColumn c)
				{
					columns.Add(new OrderingColumn(v, c));
				}
				else
				{
					// bail out with an empty list
					columns.Clear();
					break;
				}
			}
		}

		return new OrderingColumns(columns);
	}

	private Plan ValidatePlan()
	{
		Plan plan;
		List<IQueryTable> todo;
		NestedIteration iter;
		AllCondition condition;
		
		iter = new NestedIteration();
		todo = Tables.ToList();
		condition = Condition;
		// Constant relations are lifted out before any table loop; the rest stay in condition for
		// the loop.
		iter.BeforeCondition = GetSelectedConditions(ref condition, null);

		while (0 < todo.Count)
		{
			IPivot? selectedpivot = null;
			// Only tables whose alias can be selected at this point compete; the next line checks
			// that at least one remains.
			var candidates = todo.Where(t => t.Alias.CanSelect).ToList();

			RuntimeChecking.Check(candidates.Any(), null);

			// After the descending sort, the first pivot has the highest Selectivity;
			// OrderByDescending is stable, so ties keep their candidate order.
			var pivots = candidates.SelectMany(e => e.GetPivots()).OrderByDescending(p => p.Selectivity).ToList();
			
			this.Trace(this.ShowPivots, "M4198-01: found " + pivots.Count + " pivot(s) for " + candidates.Count + " tables(s) ...", this.SearchArguments.Select(e => e.ToDebugString()).ToSeparatorList("\n"), pivots.Select(e => e.ToDebugString()).ToSeparatorList("\n"));
			
			ITableAlias selectedtable;
			IConstraint selectedindex;
			Iteration selectediteration;

			// With no pivot, the first candidate is scanned, and its primary key is the index
			// passed to RemoveMatches below.
			if (pivots.Count == 0)
			{
				selectedtable = candidates.First().Alias;
				selectedindex = selectedtable.Table.PrimaryKey;
				selectediteration = iter.AddScan(selectedtable, null);
			}
			else
			{
				selectedpivot = pivots.First();

				// Relations that produced key arguments on the chosen pivot are marked covered, so
				// GetSelectedConditions drops them.
				foreach (var keyargument in selectedpivot.SearchArguments.Where(e => e.Kind is KeyArgument))
				{
					if (keyargument.Origin is ISearchArgumentOrigin origin)
					{
						origin.SetConveredByKeyArgument(keyargument);
					}
				}

				selectedtable = selectedpivot.Table;
				selectedindex = selectedpivot.Index;
				
				selectediteration = iter.AddScan(selectedtable, selectedpivot);
			}

			todo.Remove(selectedtable.GetQueryTable());
			selectedtable.SetSelected();
			// Drops relations that are now covered; for example, with A constant, B covered by
			// this pivot's key and C otherwise, the first call set BeforeCondition to A, and this
			// call returns null and leaves only C.
			selectediteration.ApplicableConditions = GetSelectedConditions(ref condition, selectedpivot);

			// remove sorted columns for the outermost pivot from ordering

			if (todo.Count + 1 == Tables.Length)
			{
				this.OrderingColumns.RemoveMatches(selectedtable, selectedindex, selectedpivot is not null ? selectedpivot.Direction : CursorDirection.Forward);
			}
		}

		// Relations that were neither constant nor covered are kept for evaluation after all
		// tables.
		iter.RemainingConditions = condition;

		plan = iter;
		
		if(IsGroupingRequired)
		{
			// Aggregation wraps the iteration and Sorting wraps that, so the sort applies to the
			// grouped result.
			plan = new Aggregation(plan, _grouping!);
		}	
		
		// Skipped when the outermost index already supplied every ORDER BY column and no
		// expression needs sorting.
		if (IsSortingRequired)
		{
			plan = new Sorting(plan, _ordering!);
		}
		
		return plan;
	}

	private AllCondition? GetSelectedConditions(ref AllCondition condition, IPivot? pivot)
	{
		AllCondition? result;
		var remaining = new List<Bucket>();
		var constant = new List<Bucket>();

		// Covered relations are dropped outright; the rest are split by IsConstant, and condition
		// is replaced by the non-constant part.
		foreach (var rel in condition.Relations)
		{
			if (rel is ISearchArgumentOrigin so && so.IsCovered)
			{
				continue;
			}
			
			if (rel.IsConstant)
			{
				constant.Add(rel);
			}
			else
			{
				remaining.Add(rel);
			}
		}

		condition = new AllCondition(remaining);
		// Null, rather than an empty condition, when nothing is constant.
		result = constant.Any() ? new AllCondition(constant) : null;
		return result;
	}
}
