using System;
using System.Collections.Generic;

using SQL2DB.Language.Abstract;
using SQL2DB.LogicalSchema;
using SQL2DB.LogicalSchema.Operators;
using SQL2DB.QueryPlanning;

namespace SQL2DB.Language.Relations;

/// <summary>
/// A comparison of two expressions. A comparison of a column gives a search argument on that
/// column: equality a key argument, the others a lower or upper bound.
/// </summary>
public class BinaryRelation : Bucket, ISearchArgumentSource, ISearchArgumentOrigin
{
	public BinaryRelation(Bucket lhs, Bucket rhs, IOperator? op)
	{
		LHS = lhs ?? throw new ArgumentNullException(nameof(lhs));
		RHS = rhs ?? throw new ArgumentNullException(nameof(rhs));
		Operator = op ?? throw new ArgumentNullException(nameof(op));
	}

	public Bucket LHS { get; }

	public Bucket RHS { get; }

	public IOperator Operator { get; }

	public bool IsCovered { get; private set; }

	public override bool IsConstant => LHS.IsConstant && RHS.IsConstant;

	public void SetConveredByKeyArgument(ISearchArgument argument)
	{
		IsCovered = true;
	}

	/// <summary>
	/// A column on either side gives an argument; on the right-hand side the comparison is
	/// mirrored, so "5 &lt; a.x" binds a.x like "a.x &gt; 5".
	/// </summary>
	public IEnumerable<ISearchArgument> QuerySearchArguments()
	{
		var result = new List<ISearchArgument>();
		if (LHS is IQueryColumn lcolumn && GetKind(Operator) is { } lkind)
		{
			result.Add(new SearchArgument(lcolumn, RHS, lkind, Operator, this));
		}
		if (RHS is IQueryColumn rcolumn && Mirror(Operator) is { } mirrored && GetKind(mirrored) is { } rkind)
		{
			result.Add(new SearchArgument(rcolumn, LHS, rkind, mirrored, this));
		}
		return result;
	}

	public override string GetReparseableString() => LHS.GetReparseableString() + " " + Operator.GetReparseableString() + " " + RHS.GetReparseableString();

	private static ArgumentKind? GetKind(IOperator op) => op switch
	{
		CompareEqualOperator => new KeyArgument(),
		CompareGreaterOperator => new LowerExclusiveBoundArgument(),
		CompareGreaterEqualOperator => new LowerInclusiveBoundArgument(),
		CompareLessOperator => new UpperExclusiveBoundArgument(),
		CompareLessEqualOperator => new UpperInclusiveBoundArgument(),
		_ => null,
	};

	private static IOperator? Mirror(IOperator op) => op switch
	{
		CompareEqualOperator => op,
		CompareGreaterOperator => new CompareLessOperator(),
		CompareGreaterEqualOperator => new CompareLessEqualOperator(),
		CompareLessOperator => new CompareGreaterOperator(),
		CompareLessEqualOperator => new CompareGreaterEqualOperator(),
		_ => null,
	};
}
