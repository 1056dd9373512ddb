using System;
using System.Collections.Generic;

namespace DORLERIA.Diagnostics
{
    /// <summary>
    /// Process-wide counts of reported events by source type and event name: occurrences and
    /// errors.
    /// </summary>
    public static class DORLERIAStatisticsCollector
    {
        private class Entry
        {
            public long Count;
            public long Errors;
        }

        private static readonly Dictionary<(Type, string), Entry> _entries = new Dictionary<(Type, string), Entry>();

        public static void ReportEvent(Type source, string name, string argument, Exception error)
        {
            lock (_entries)
            {
                if (!_entries.TryGetValue((source, name), out var entry))
                {
                    _entries.Add((source, name), entry = new Entry());
                }
                entry.Count++;
                if (null != error) entry.Errors++;
            }
        }
    }
}
