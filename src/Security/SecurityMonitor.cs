using Common;
using Security.Diagnostics;
using System.Collections.Generic;

namespace Security
{
	public static class SecurityMonitor
	{
		private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(SecurityMonitorTraceFlag));
		private static readonly HashSet<string> _already = new HashSet<string>();

		public static void Report(string message)
		{
			if (Verbose)
			{
				// HashSet.Add returns false for a repeat, so each distinct message is logged once
				// per process; the set only grows, and access to it is serialized with a lock.
				bool added;
				lock (_already)
				{
					added = _already.Add(message);
				}
				if (added)
				{
					Log.Network("{0}", message);
				}
			}
		}

		public static void ReportAccessCheck(string component, string username, string privilege, bool granted)
		{
			if (Verbose)
			{
				// Denials log at Screeching so they stand out from grants.
				Log.Create(granted ? LogSeverity.Information : LogSeverity.Warning)
					.WithHeader("M4914-08: {0,-10} {1,-30} {2} {3}", component, username, privilege, granted ? "granted" : "denied")
					.WithStackTrace()
					.Submit();
			}
		}

	}


}

namespace Security.Diagnostics
{
	public class SecurityMonitorTraceFlag
	{
	}
}
