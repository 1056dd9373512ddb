using System;
using System.Collections.Generic;
using System.Data;

namespace SQL2DB.Diagnostics;

/// <summary>
/// Process-wide counts of VDB command calls by command type: calls, failures and total time.
/// </summary>
public sealed class VdbStatisticsCollector
{
	private class Entry
	{
		public long Calls;
		public long Failures;
		public TimeSpan Duration;
	}

	private static readonly Lazy<VdbStatisticsCollector> _instance = new Lazy<VdbStatisticsCollector>(() => new VdbStatisticsCollector());
	private readonly Dictionary<CommandType, Entry> _entries = new Dictionary<CommandType, Entry>();

	public static VdbStatisticsCollector Instance => _instance.Value;

	private VdbStatisticsCollector()
	{
	}

	public void ReportCall(VdbCallReport report)
	{
		lock (_entries)
		{
			if (!_entries.TryGetValue(report.CommandType, out var entry))
			{
				_entries.Add(report.CommandType, entry = new Entry());
			}
			entry.Calls++;
			if (null != report.Error) entry.Failures++;
			entry.Duration += report.Watch.Elapsed;
		}
	}
}
