using System;
using System.Linq;

using Common;

using SQL2DB.Diagnostics;
using SQL2DB.Extensions;
using SQL2DB.Language;
using SQL2DB.LogicalSchema;
using SQL2DB.LogicalSchema.Operators;
using SQL2DB.QueryPlanning;

namespace SQL2DB.QueryPlanning;

/// <summary>
/// Base type for how a search condition or ordering uses an index column; pivots are chosen by
/// SelectivityFactor, highest first.
/// </summary>
public abstract class ArgumentKind
{
	protected ArgumentKind()
	{

	}

	/// <summary>
	/// Gets a number greater than 0.0 and less than 1.0 that represents
	/// how effective a condition that makes use of a certain <see cref="ArgumentKind"/> 
	/// will make use of an index.
	/// </summary>
	public virtual double SelectivityFactor => 0.0;
	
	// for debugging
	public override string ToString() => GetType().Name;

	/// <summary>
	/// An ordering condition was given with the <paramref name="order"/> argument, it is up to the 
	/// argument kind to compare this to the ordering given for the current column, and report if it 
	/// is compatible (which it almost always is) and then to calculate the resulting ordering direction 
	/// that will be set on the resulting cursor loop argument for table accesses.
	/// </summary>
	/// <param name="already">
	/// If any other condition has been given and has set the passed in order, then the current condition 
	/// can no longer determine the cursor loop direction.  The return value also reports if the ordering 
	/// is compatible.
	/// </param>
	public virtual bool GetCursorDirection(ref CursorDirection already, SortOrder order)
	{
		// Kinds that do not override this report an incompatible ordering and log a warning
		// instead of throwing.
		Log.Warning("[ArgumentKind] class [{0}] does not play [GetCursorDirection].", GetType().Name);
		return false;
	}
	
	public virtual IOperator? GetBoundaryOperator(IOperator sop) => null;
}

public abstract class SearchArgumentKind: ArgumentKind
{
	protected SearchArgumentKind()
	{
	}
	
	public override IOperator? GetBoundaryOperator(IOperator sop)
	{
		// Search kinds must override this; reaching the base throws.
		throw new NotImplementedException("E2138-04: search argument [" + this + "] does not implement [GetBoundaryOperator].");
	}
}

/// <summary>
/// A range bound on an index column; its selectivity sits between an ordering-only argument and a
/// key lookup.
/// </summary>
public abstract class BoundArgument : SearchArgumentKind
{
	protected BoundArgument()
	{
	}

	/// <summary>
	/// For bound arguments we add 0.001 if the bound matches the natural ordering of the index,
	/// this may result in slightly better selectivity.   To exemplify, if we have the condition
	/// "ORDER BY HP ASC HP > 8" then for the same index, table combination we may have the 
	/// condition "ORDER BY HP DESC" which would not match the ordering in reverse.
	/// This was done to get a more stable answer from the index-selector tests.
	/// </summary>
	public override double SelectivityFactor => 0.36787944117144233 + (this.MatchesOrdering ? 0.001 : 0);

	/// <summary>
	/// If the ordering for the index this search argument is applicable to is compatible with the ordering of this 
	/// bound argument, this is set to true by the <see cref="IndexSelector4197"/>.  It will affect the value returned 
	/// from <see cref="SelectivityFactor"/>.
	/// </summary>
	public bool MatchesOrdering { get; set; }

	protected abstract SortOrder CompatibleSortOrder { get; }

	public override bool GetCursorDirection(ref CursorDirection already, SortOrder order)
	{
		var match = this.CompatibleSortOrder;
		// A lower bound runs forward for ASC and in reverse for DESC; an upper bound does the
		// opposite.
		var dir = order == match ? CursorDirection.Forward : CursorDirection.Reverse;

		if (already != CursorDirection.Undetermined)
		{
			// When an earlier condition has already fixed the direction, a different direction
			// makes the ordering incompatible and leaves the value unchanged.
			if (already != dir)
			{
				return false;
			}
		}

		already = dir;

		return true;
	}
	
	public override IOperator? GetBoundaryOperator(IOperator op)
	{
		// Strict comparisons are widened to inclusive ones for the index boundary, so rows equal
		// to the bound are still reached; the strict test has to be applied again on each row.
		if (op is CompareGreaterOperator)
		{
			return new CompareGreaterEqualOperator();
		}
		else if (op is CompareGreaterEqualOperator)
		{
			return op;
		}
		else if (op is CompareLessEqualOperator)
		{
			return op;
		}
		else if (op is CompareLessOperator)
		{
			return new CompareLessEqualOperator();
		}
		else
		{
			// Only the four comparison operators are valid bounds.
			throw new InvalidOperationException("E2138-05: unexpected boundary operator [" + op + "].");
		}
	}
}

public class KeyArgument : SearchArgumentKind
{
	public KeyArgument()
	{
	}
	
	/// <summary>
	/// Key lookups score 1.0, the highest value, so a pivot with a key argument is taken first.
	/// </summary>
	public override double SelectivityFactor => 1.0;

	public override bool GetCursorDirection(ref CursorDirection already, SortOrder order)
	{
		// unique search
		// we have found this to happen when there is no early abort in the query plan, and 
		// we get a condition on a unique key (the unique key will always be tested first,
		// as its selectivity is 1.0), and there are still joins remaining, so the key search
		// will fail to iterate to NEXT and return another record (which of course would 
		// never happen anyway for a unique key).
		return true;
	}

	/// <summary>
	/// An equality key search keeps its operator unchanged as the boundary.
	/// </summary>
	public override IOperator? GetBoundaryOperator(IOperator sop) => sop;
}

public abstract class LowerBoundArgument : BoundArgument
{
	protected override SortOrder CompatibleSortOrder => SortOrder.Ascending;

	protected LowerBoundArgument()
	{

	}
}

public class LowerInclusiveBoundArgument : LowerBoundArgument
{
	public LowerInclusiveBoundArgument()
	{
	}
}

public class LowerExclusiveBoundArgument : LowerBoundArgument
{
	public LowerExclusiveBoundArgument()
	{
	}
}

public abstract class UpperBoundArgument : BoundArgument
{
	protected override SortOrder CompatibleSortOrder => SortOrder.Descending;

	protected UpperBoundArgument()
	{

	}
}

public class UpperInclusiveBoundArgument : UpperBoundArgument
{
	public UpperInclusiveBoundArgument()
	{
	}
}

public class UpperExclusiveBoundArgument : UpperBoundArgument
{
	public UpperExclusiveBoundArgument()
	{
	}
}

public abstract class OrderingArgumentKind : ArgumentKind
{
	protected OrderingArgumentKind()
	{
	}
	
	public abstract bool IsCompatible(SortOrder order);
	
	/// <summary>
	/// Position of the column within the ORDER BY list, shown in ToString.
	/// </summary>
	public int Position { get; set; }

	public override string ToString()
	{
		return base.ToString() + "(" + this.Position + ")";
	}
}

public class AscendingOrderingArgument : OrderingArgumentKind
{
	public AscendingOrderingArgument()
	{
	}

	public override bool IsCompatible(SortOrder order)
	{
		return order == SortOrder.Ascending;
	}
}

public class DescendingOrderingArgument : OrderingArgumentKind
{
	public DescendingOrderingArgument()
	{

	}

	public override bool IsCompatible(SortOrder order)
	{
		return order == SortOrder.Descending;
	}
}
