/*
 * Logs security events as debug entries, but only while class tracing is enabled for this monitor.
 */
using Common;

using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
    public static class CUBESecurityMonitor
    {
        public static void Report(SecurityEventCode code, object argument, object context = null)
        {
            // Only the argument's type name is logged, never its value, and the code is quoted and
            // padded to 24 characters.
            if (ShowVerbose)
                Common.Log.Create(LogSeverity.Debug).WithHeader("M4767-01: CUBE.NET security " + code.ToString().SQLIDQuote().PadRight(24) + (argument != null ? $" object [{argument.GetType().Name}]" : string.Empty) + (context != null ? $" from [{context}]" : string.Empty) + ":").Submit(); // 4767-01
        }

        static private bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(CUBESecurityMonitor));
    }
}
