/*
 * Declares an Iteration subtype that adds no members of its own.
 */
using Common;

using SQL2DB.Diagnostics;
using SQL2DB.Extensions;
using SQL2DB.LogicalSchema;
using SQL2DB.LogicalSchema.Operators;

namespace SQL2DB.QueryPlanning;

internal class FullScan : Iteration
{
	public FullScan()
	{
	}
}
