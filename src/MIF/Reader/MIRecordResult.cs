using System.Collections.Generic;

namespace MIF.Reader
{
	/// <summary>
	/// A typed record found by MIResultReader, with the container paths of the results above it.
	/// </summary>
	public class MIRecordResult<T>
	{
		public IEnumerable<string> Path { get; }

		public T Record { get; }

		public MIRecordResult(IEnumerable<string> path, T record)
		{
			Path = path;
			Record = record;
		}
	}
}
