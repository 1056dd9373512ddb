using Common;
using System.Collections.Generic;
using Security.Diagnostics;
using System.Collections.Concurrent;
namespace Security
{
    /// <summary>
    /// Trace output for security decisions. Nothing is logged unless the SecurityMonitorTraceFlag
    /// trace is enabled.
    /// </summary>
    public static class SecurityMonitor
    {
        /// <summary>
        /// This is evaluated on every call, so enabling or disabling the trace takes effect
        /// immediately.
        /// </summary>
        private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(SecurityMonitorTraceFlag));
        private static readonly HashSet<string> _already = new HashSet<string>();
        public static void Report(string message)
        {
            if (Verbose)
            {
                // Each distinct message is logged once per process and then remembered for good,
                // so varied messages make the set grow without bound. HashSet is not thread-safe,
                // so access to it is serialized with a lock.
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
                // A denial is logged at Error severity and a grant at Info. Both carry a stack
                // trace so the caller of the check can be seen.
                Log.Create(granted ? LogSeverity.Information : LogSeverity.Error).WithHeader("M4914-08: {0,-10} {1,-30} {2} {3}", component, username, privilege, granted ? "granted" : "denied").WithStackTrace().Submit();
            }
        }
    }
}
