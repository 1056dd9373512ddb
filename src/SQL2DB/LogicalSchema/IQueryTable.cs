using System.Collections.Generic;

namespace SQL2DB.LogicalSchema;

/// <summary>
/// A table alias while a plan is chosen: the search arguments on it and the pivots they give.
/// </summary>
public interface IQueryTable
{
	ITableAlias Alias { get; }

	IEnumerable<ISearchArgument> SearchArguments { get; }

	void AddSearchArgument(ISearchArgument sarg);

	IEnumerable<IPivot> GetPivots();
}
