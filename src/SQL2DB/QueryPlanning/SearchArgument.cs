/*
 * Describes one predicate or ordering term on a query column for index selection. The first
 * constructor holds a comparison of the column with a right-hand expression; the second holds only
 * an ORDER BY position and direction. Value and BoundaryCondition derive the value to search with
 * and a relation for the index bound.
 */
using System;
using System.Text;
using Common;
using SQL2DB.Extensions;
using SQL2DB.Language;
using SQL2DB.Language.DQL;
using SQL2DB.Language.Queries;
using SQL2DB.Language.Queries.Conditions;
using SQL2DB.Language.Relations;
using SQL2DB.LogicalSchema;
using SQL2DB.PhysicalSchema;

namespace SQL2DB.QueryPlanning;

internal sealed class SearchArgument : ISearchArgument
{

	#region IQueryArgument Members

	public object BoundaryCondition => GetBoundaryCondition();

	public ArgumentKind Kind { get; }

	public object Value => GetValue();
	#endregion
	public IQueryColumn Column { get; }
	public IOperator Operator { get; }
	public bool IsConstant => GetIsConstant();
	private Bucket? RHS { get; }
	public object? Origin { get; }

	#region Constructors

	public SearchArgument(IQueryColumn column, Bucket rhs, ArgumentKind kind, IOperator op, Bucket? origin)
	{
		Column = column ?? throw new ArgumentNullException(nameof(column));
		Operator = op ?? throw new ArgumentNullException(nameof(op));
		RHS = rhs ?? throw new ArgumentNullException(nameof(rhs));
		Origin = origin;
		Kind = kind;
	}

	/// <summary>
	/// Ordering arguments leave RHS and Operator unset, so Value throws InvalidOperationException
	/// for them, and so does BoundaryCondition, which goes through Value.
	/// </summary>
	public SearchArgument(IQueryColumn column, SortOrder order, int position)
	{
		Column = column ?? throw new ArgumentNullException(nameof(column));
		if (order == SortOrder.Descending)
		{
			Kind = new DescendingOrderingArgument { Position = position };
		}
		else
		{
			Kind = new AscendingOrderingArgument { Position = position };

		}
	}
	#endregion

	#region Overridden Methods

	public override string ToString()
	{
		return "SearchArgument(" + Column?.ToString() + ", " + Kind?.ToString() + ")";
	}

	public string ToDebugString()
	{
		var text = new StringBuilder();
		text.AppendFormat(" {0,3}", (GetIsConstant() == true ? "*" : ""));
		text.AppendFormat(" {0,-20}", Column.Alias.Name.SQLIDQuote() + "." + Column.Name.SQLIDQuote());
		text.AppendFormat(" {0:0.00000,10}", Kind.SelectivityFactor);
		text.AppendFormat(" {0,-30}", Kind);
		text.AppendFormat(" {0,-5}", Operator?.GetReparseableString());
		text.AppendFormat(" {0,-20}", RHS);
		return text.ToString();
	}
	#endregion

	#region Implementation

	/// <summary>
	/// Only search-kind arguments can be constant: a column fixed to a static constant counts as
	/// constant, and otherwise the right-hand side decides.
	/// </summary>
	private bool GetIsConstant()
	{
		var constant = false;
		if (Kind is SearchArgumentKind)
		{
			if (Column.StaticConstant != null)
			{
				constant = true;
			}
			else if (RHS != null)
			{
				constant = RHS.IsConstant;
			}
		}
		return constant;
	}

	/// <summary>
	/// Picks the most direct value to search with, in this order: a constant right-hand side
	/// itself, the column's own static constant, the static constant of a right-hand column, and
	/// finally the right-hand expression as it is.
	/// </summary>
	private object GetValue()
	{
		if (RHS == null)
		{
			throw new InvalidOperationException();
		}

		// constant value? return the literal directly..
		if (RHS.IsConstant)
		{
			return RHS;
		}

		// constant column expression (outer references)
		if (Column.StaticConstant != null)
		{
			return Column.StaticConstant;
		}

		// bound column (other table outer references)
		if (RHS is IQueryColumn col && col.StaticConstant != null)
		{
			return col.StaticConstant;
		}
		return RHS;
	}

	/// <summary>
	/// Builds the relation column-operator-value, using the boundary operator that the kind derives
	/// from the comparison operator.
	/// </summary>
	private object GetBoundaryCondition()
	{
		return new BinaryRelation((Bucket)Column, (Bucket)Value, Kind.GetBoundaryOperator(Operator));
	}


	#endregion

}
