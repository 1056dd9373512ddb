using System.Collections.Generic;

using SQL2DB.LogicalSchema;

namespace SQL2DB.Language.Abstract;

/// <summary>
/// A part of a statement that yields search arguments for the index selection.
/// </summary>
public interface ISearchArgumentSource
{
	IEnumerable<ISearchArgument> QuerySearchArguments();
}
