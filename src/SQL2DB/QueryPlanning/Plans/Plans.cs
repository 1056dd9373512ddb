/*
 * Query plans form a chain in which a nested iteration over table aliases always comes first, and
 * sorting, aggregation and spooling steps each wrap the step before them. Each step's debug text
 * prints the earlier steps first and then its own line, so the whole chain reads from the first
 * step down. The nested iteration keeps its scans in the order they were added, and each scan
 * carries a running row estimate. Counter variables for outer scans are allocated after the base
 * allocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQL2DB.Language.Queries.Conditions;
using SQL2DB.LogicalSchema;
using SQL2DB.Diagnostics;
using Common;
using Common.Tokenization;
using SQL2DB.Language.DQL;
using SQL2DB.Language;
using SQL2DB.Extensions;
using SQL2DB.Factory;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.QueryPlanning.Plans;

internal class NestedIteration : Plan
{
	private List<Iteration> _entries = new List<Iteration>();
	/// <summary>
	/// Starts at 1, so the first full or range scan sets it to that table's estimate. For example,
	/// scans of tables estimated at 100 and 20 rows give 100 and then 2000, and a unique lookup
	/// after them stays at 2000.
	/// </summary>
	private double _estimatedrowcount = 1;
	public AllCondition? BeforeCondition;
	public AllCondition? RemainingConditions;
	public IEnumerable<Iteration> Entries => _entries;
	/// <summary>
	/// Nested iteration always starts a plan chain.
	/// </summary>
	public override Plan? PreviousStep => null;

	public override string ToDebugString()
	{
		var w = new TokenWriter();
		w.WriteLine("NESTED ITERATION");
		w.Indent();
		foreach (var entry in _entries)
		{
			string detail;
			var pivot = entry.Pivot;
			var table = entry.Table;
			// Without a pivot the scan is shown over the primary key; the direction is printed
			// only when it isn't forward.
			detail = table.Table?.ToString() + "." + (pivot == null ? table.Table.PrimaryKey.Name.SQLIDQuote() : entry.Pivot.Index.Name.SQLIDQuote() +
				(pivot.Direction != CursorDirection.Forward ? " " + pivot.Direction : ""));

			var buffer = new StringBuilder();
			// The alias, entry type and detail are padded to 7, 20 and 30 characters so entries
			// line up in columns; longer values push the later columns to the right.
			buffer.AppendFormat(" {0,-7}", table.Name.SQLIDQuote());
			buffer.AppendFormat(" {0}", table.Action);
			buffer.AppendFormat(" {0,-20}", entry.GetType().Name);
			buffer.AppendFormat(" {0,-30}", detail);
			w.Write(buffer.ToString());
			if (table.IsKeyUpdate) w.Write(" KEY-UPDATE");
			if (table.RequireSpooler) w.Write(" SPOOLER");
			if (entry.IsQuantified) w.Write(" QUANTIFIED");
			if (pivot != null)
			{
				w.Write(" VALUES (" + entry.Pivot.Values.ToSeparatorList(", ") + ")");
			}
			var qtableorigin = table.Origin;
			if (qtableorigin != null)
			{
				w.Write(" (from [" + qtableorigin + "])");
			}
			w.WriteLine();
		}
		w.UnIndent();
		return w.Text;
	}

	/// <summary>
	/// Unique key lookups leave the running row estimate unchanged; full and range scans multiply
	/// it by the table's estimate, so each entry records the cumulative product at its nesting
	/// depth.
	/// </summary>
	public Iteration AddScan(ITableAlias table, IPivot? pivot = null)
	{
		// add plan entry..
		Iteration entry;
		if (pivot == null)
		{
			entry = new FullScan();
			_estimatedrowcount *= table.EstimatedRowCount;
		}
		else if (pivot.IsUnique)
		{
			entry = new IndexKeyLookup();
		}
		else
		{
			entry = new IndexRangeScan();
			_estimatedrowcount *= table.EstimatedRowCount;
		}
		entry.Table = table;
		entry.Pivot = pivot;
		// The estimate is stored after this entry's own multiplication, so a full or range scan's
		// estimate already includes its own table.
		entry.EstimatedRowCount = _estimatedrowcount;
		_entries.Add(entry);
		return entry;
	}

	public Iteration? QueryScan(ITableAlias table)
	{
		// The interface operands are compared by reference, and the first entry added for that
		// alias wins; the result is null when the alias has no scan.
		return _entries.Where(e => e.Table == table).FirstOrDefault();
	}

	/// <summary>
	/// Only outer iterations get an INT counter variable.
	/// </summary>
	public override void AllocateVariables(StatementContext context)
	{
		base.AllocateVariables(context);
		foreach (var entry in Entries)
		{
			if (entry.IsOuter)
			{
				// Each outer entry gets its own variable, and these are allocated in entry order
				// after the base allocation.
				entry.CounterVariable = context.AllocateVariable(DataTypeFactory.Create(DataTypeIdentifier.INT));
			}
		}
	}
}

internal class Sorting : Plan
{
	public override Plan PreviousStep { get; }
	public OrderingExpression Ordering { get; }

	public Sorting(Plan previous, OrderingExpression ordering)
	{
		PreviousStep = previous;
		Ordering = ordering;
	}

	public override string ToDebugString()
	{
		var w = new TokenWriter();
		w.WriteLine(PreviousStep.ToDebugString());
		w.WriteLine("SORTING " + Ordering.Select(b => b.GetReparseableString()).ToSeparatorList());
		return w.Text;
	}
}

internal class Aggregation : Plan
{
	public override Plan PreviousStep { get; }
	public GroupingExpression Grouping { get; }

	public Aggregation(Plan previous, GroupingExpression grouping)
	{
		Grouping = grouping;
		PreviousStep = previous;
	}

	public override string ToDebugString()
	{
		var w = new TokenWriter();
		w.Write(PreviousStep.ToDebugString());
		// Grouping items are printed in their reparseable form and joined by the default
		// separator.
		w.WriteLine("AGGREGATION " + Grouping.Select(b => b.GetReparseableString()).ToSeparatorList());
		return w.Text;
	}
}

internal class Spooling : Plan
{
	public override Plan PreviousStep { get; }
	public ValueList? Values { get; }
	public Spooling(Plan previous, IEnumerable<Bucket>? values = null)
	{
		PreviousStep = previous;
		// Values stays null when no buckets are given; the debug text never prints it.
		Values = values == null ? null : new ValueList(values);
	}

	public override string ToDebugString()
	{
		var w = new TokenWriter();
		w.Write(PreviousStep.ToDebugString());
		w.WriteLine("SPOOLING");
		return w.Text;
	}
}
