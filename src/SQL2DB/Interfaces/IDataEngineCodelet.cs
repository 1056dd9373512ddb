using System.Collections.Generic;

using SQL2DB.LogicalSchema;

namespace SQL2DB.Interfaces;

/// <summary>
/// Compiled code of a statement or procedure, with its listing and declared parameters.
/// </summary>
public interface IDataEngineCodelet
{
	string Listing { get; }

	IEnumerable<IParameter> Parameters { get; }
}
