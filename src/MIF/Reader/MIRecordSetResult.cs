using System.Collections.Generic;
using MIF.Data;

namespace MIF.Reader
{
	/// <summary>
	/// A record set found by MIResultReader, with the container paths of the results above it.
	/// </summary>
	public class MIRecordSetResult
	{
		public IEnumerable<string> Path { get; }

		public MIRecordSet RecordSet { get; }

		public MIRecordSetResult(IEnumerable<string> path, MIRecordSet rs)
		{
			Path = path;
			RecordSet = rs;
		}
	}
}
