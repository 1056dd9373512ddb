/*
 * Declares another Iteration subtype with only a parameterless constructor and no further members.
 */
using Common;
using Common.Data;

using SQL2DB.Language.Queries.Conditions;
using SQL2DB.LogicalSchema;
using SQL2DB.QueryPlanning;

namespace SQL2DB.QueryPlanning;

internal class IndexKeyLookup : Iteration
{
	public IndexKeyLookup()
	{
	}
}
