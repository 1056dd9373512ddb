/*
 * Wraps an MIQuery to read its path segments and paging values. A null path is treated as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using MIF.Data;

namespace MIF.Converters
{
	public class MIQueryAnalyzer
	{
		public IEnumerable<string> Names => Segments.Select(s => s.Name);
		public int NumberOfSegments => Segments.Count();
		public string Path => Names.ToPath();
		public MIQuery Query { get; }
		public IEnumerable<MISegment> Segments => Query.Path ?? new List<MISegment>();
		/// <summary>
		/// Zero means no limit: Fetch 0 gives int.MaxValue, and Fetch 10 gives 10.
		/// </summary>
		public int Fetch => Query.Fetch == 0 ? int.MaxValue : Query.Fetch;
		public int Offset => Query.Offset == 0 ? 0 : Query.Offset;

		public MIQueryAnalyzer(MIQuery query)
		{
			Query = query ?? throw new ArgumentNullException();
		}

		/// <summary>
		/// Drops the first segment. For example, segments [a, b, c] yield a query over [b, c].
		/// </summary>
		public MIQuery CreateNestedQuery() => new MIQuery(Segments.Skip(1));
	}
}
