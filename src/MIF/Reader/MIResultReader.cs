/*
 * Collects MIResult trees and walks them depth-first to extract record sets, typed records, error
 * messages and a text summary. EnumerateResults is the shared walker: for each result it extends
 * the path with the container path, calls the callback, then recurses into the nested Results, so
 * parents come before children. MakeUnTyped uses the same walk to replace typed record sets in
 * place through MIRecordSetConverter.
 */
using System;
using Common;
using System.Collections.Generic;
using MIF.Converters;
using MIF.Data;
using System.Linq;
using MIF.Exceptions;
using System.Text;
using System.Collections;


using MIF.Data.Attributes;
using MIF.Data.RecordSets;
using MIF.Extensions;

namespace MIF.Reader
{
	[HtmlConverterBinding("MifToHtmlConverter")]
	public class MIResultReader
	{
		/// <summary>
		/// The path lists container paths from the top result down to the result holding the set.
		/// </summary>
		public delegate bool RecordSetFilter(IEnumerable<string> path,MIRecordSet rs);

		/// <summary>
		/// Results added through WithResult. GetRecordSets, GetErrors and the instance summary walk
		/// them in insertion order.
		/// </summary>
		private readonly List<MIResult> _results;
		/// <summary>
		/// Shared empty list used when a result's RecordSets is null, so loops need no null check.
		/// </summary>
		private static readonly IEnumerable<MIRecordSet> NoRecordSets = new List<MIRecordSet>();

		public MIResultReader()
		{
			_results = new List<MIResult>();
		}

		public MIResultReader WithResult(MIResult result)
		{
			_results.Add(result);
			return this;
		}

		public IEnumerable<MIRecordSetResult> GetRecordSets(RecordSetFilter filter = null)
		{
			var resultset = new List<MIRecordSetResult>();
			filter = filter ?? ((p,rs) => true);
			EnumerateResults(_results,
				new string[0],
				(p,r) =>
				{
					var recordsets = r.RecordSets ?? NoRecordSets;
					foreach (var rs in recordsets.Where(rs=>filter(p,rs)))
					{
						resultset.Add(new MIRecordSetResult(p,rs));
					}
				}
			);
			return resultset;
		}
		 
		public IEnumerable<MIRecordResult<T>> GetRecords<T>(RecordSetFilter filter = null)
		{
			var recordsets = GetRecordSets(filter);
			// Only sets whose descriptor RecordType is exactly T are used, so derived types and
			// untyped sets are skipped.
			foreach (var rs in recordsets.Where(rs => rs.RecordSet.Descriptor?.RecordType == typeof(T)))
			{
				foreach (var record in rs.RecordSet.Items.OfType<T>())
				{
					yield return new MIRecordResult<T>(
						rs.Path,record
					);
				}
			}
		}

		/// <summary>
		/// Alters the given result tree in place and returns the same instance. The reader's stored
		/// results are not touched.
		/// </summary>
		public MIResult MakeUnTyped(MIResult argument,Func<MIRecordSet,bool> applicable = null)
		{
			applicable = applicable ?? (rs => true);

			EnumerateResults(new[] { argument},
				new string[] { },
				(p, r) =>
				{
					var recordsets = r.RecordSets;
					if (recordsets != null)
					{
						// Entries are replaced by index, so the owning result ends up holding the
						// untyped sets.
						for(var i=0;i<recordsets.Count;i++)
						{
							var rs = recordsets[i];
							if (applicable(rs))
							{
								recordsets[i] = MIRecordSetConverter.MakeUnTyped(rs);
							}
						}
					}
				}
			);
			return argument;
		}

		public IEnumerable<Exception> GetErrors()
		{
			var erroritems = new List<Exception>();
			EnumerateResults(_results,
				new string[0],
				(p, rs) =>
				{
					var error = rs.ErrorMessage;
					// Null, empty and whitespace messages are skipped. Every remaining message
					// becomes its own exception, in walk order.
					if (error != null && !string.IsNullOrWhiteSpace(error))
					{
						erroritems.Add(new MIResultException(error));
					}
				}
			);
			return erroritems;
		}

		/// <summary>
		/// Follows only the first nested result at each level. For example, A with children [B, C],
		/// where B has child D, returns D.
		/// </summary>
		public MIResult GetBottomResult(MIResult result)
		{
			while (result.Results != null && 0 < result.Results.Count)
			{
				result = result.Results.First();
			}
			return result;
		}

		public string ToSummaryString()
		{
			var result = new StringBuilder();
			foreach (var r in _results)
			{
				ToSummaryString(result, r, depth: 0);
			}
			return result.ToString();
		}

		public static string ToSummaryString(MIResult mr)
		{
			var result = new StringBuilder();
			ToSummaryString(result, mr, depth: 0);
			return result.ToString();
		}

		/// <summary>
		/// Each level indents two spaces and narrows the path column by the same amount, so the
		/// pipes stay aligned. At depth 0 the column is 40 wide, and at depth 1 it is 38 after a
		/// 2-space margin. Record set lines start with " ~" and take 2 more off the width.
		/// </summary>
		private static void ToSummaryString(StringBuilder result, MIResult mr, int depth)
		{
			var indent = 2 * depth;
			var margin = new string(' ', indent);
			var spacing = 40 - indent;
			result.AppendFormat(margin + "|{0,-" + (spacing) + "}|{1,-30}|{2}", mr.ContainerPath, mr.Origin, mr?.ErrorMessage);
			result.AppendLine();
			spacing = 40 - indent - 2;
			foreach (var item in mr.RecordSets ?? NoRecordSets)
			{
				result.AppendFormat(margin + " ~|{0,-" + (spacing) + "}|{1,5}|{2}", item.Path, item.Items?.Count, item.Descriptor?.RecordType?.Name);
				result.AppendLine();
			}
			foreach (var item in mr.Results ?? new List<MIResult>())
			{
				ToSummaryString(result, item, depth: depth + 1);
			}
		}

		/// <summary>
		/// The path grows by one ContainerPath per level. For example, root "a" with child "b"
		/// gives ["a"] and then ["a", "b"], and a null ContainerPath enters as a null element.
		/// </summary>
		private void EnumerateResults(IEnumerable<MIResult> collection, IEnumerable<string> path, Action<IEnumerable<string>,MIResult> callback) 
		{
			// Nested Results are checked for null before recursing, so only the top-level call can
			// get null here.
			collection = collection ?? throw new ArgumentNullException(nameof(collection));
			foreach (var mr in collection)
			{
				var cpath = path.Concat(new[] { mr.ContainerPath });
				callback(cpath, mr);
				var items = mr.Results;
				if (items != null)
				{
					EnumerateResults(items,cpath, callback);
				}
			}
		}
	}
}
