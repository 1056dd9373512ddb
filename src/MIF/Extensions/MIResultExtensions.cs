/*
 * Extension helpers on MIResult: a summary string through MIResultReader, attaching an exception
 * as an error message, and collecting records of one type from a result tree.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using MIF.Reader;
using Common;

namespace MIF.Extensions
{
	public static class MIResultExtensions
	{
		public static string ToSummaryString(this MIResult result)
		{
			return MIResultReader.ToSummaryString(result);
		}

		public static MIResult WithException(this MIResult result, Exception error)
		{
			if (error != null)
			{
				// The exception is pruned before summarizing. A null error returns the result
				// unchanged.
				error = error.PruneToSignificant();
				result = result.WithErrorMessage(error.ToSummaryString());
			}
			return result;
		}

		/// <summary>
		/// Results are collected depth-first: this result's record sets first, then each nested
		/// result. Sets with null Items are skipped, and OfType drops items of other types. The
		/// element walk is deferred until the sequence is enumerated.
		/// </summary>
		public static IEnumerable<T> ExtractRecords<T>(this MIResult argument)
		{
			var items = Enumerable.Empty<T>() ;
			if (argument.RecordSets != null)
			{
				items = argument.RecordSets
					.Where(rs => rs.Items != null)
					.SelectMany(rs => rs.Items?.OfType<T>());
			}
			if (argument.Results != null)
			{
				items = items.Concat(argument.Results.SelectMany(r=>r.ExtractRecords<T>()));
			}
			return items;
		}
	}
}
