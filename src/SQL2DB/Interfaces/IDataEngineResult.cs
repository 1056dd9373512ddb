using System.Collections.Generic;

using SQL2DB.Records;

namespace SQL2DB.Interfaces;

/// <summary>
/// The record sets an executed command produced, in order.
/// </summary>
public interface IDataEngineResult
{
	IEnumerable<RecordSet> RecordSets { get; }
}
