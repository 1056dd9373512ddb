/*
 * Declares an Iteration subtype with no members beyond those it inherits, so it carries only the
 * base loop state.
 */
using Common;
using Common.Data;

using SQL2DB.Extensions;
using SQL2DB.Language.Queries.Conditions;
using SQL2DB.LogicalSchema;
using SQL2DB.LogicalSchema.Operators;
using SQL2DB.QueryPlanning;

namespace SQL2DB.QueryPlanning;

internal class IndexRangeScan : Iteration
{
	public IndexRangeScan()
	{
	}
}
