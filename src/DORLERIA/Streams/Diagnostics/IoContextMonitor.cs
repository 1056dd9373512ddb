/*
 * Counts I/O contexts across the process through one shared instance that the static Report
 * forwards to. A Created status raises both the total and the active count. A Completed status
 * lowers the active count and adds a failure when an error comes with it. Counters change through
 * Interlocked, so reports arriving on different threads at once do not lose updates. When tracing
 * is enabled for this class, each report is also logged with a stack trace.
 */
using System;
using System.Threading;
using Common;
using DORLERIA.Streams.IO;

namespace DORLERIA.Streams.Diagnostics
	{
	public class IoContextMonitor
		{
        #region Construction

        public IoContextMonitor() {}
        protected static bool Verbose => ClassTrace.IsTraceEnabled(typeof(IoContextMonitor));

        #endregion
        #region Public operations

        public static IoContextMonitor Instance => _instance.Value;

        public long TotalNumberOfOperations => _totalcount;
        public long NumberOfActiveOperations => _activecount;

        public void Clear()
            {
            _totalcount  = 0;
            _activecount = 0;
            }

        public static void Report(IoContext context, IoContextStatusCode status, Exception error = null)
            {
            Instance.ReportWork(context, status, error);
            }

        private void ReportWork(IoContext context, IoContextStatusCode status, Exception error)
            {
            // Tracing ...

            if (Verbose)
				{
                // Top-level contexts log at Information level and nested ones at Debug, so only
                // outermost operations show at ordinary log levels.
                Log.Create(context.IsTop ? LogSeverity.Information : LogSeverity.Debug).
                    WithHeader("M4316-01: I/O context " + ("[" + context + "]").PadRight(60) + " status [" + status + "].").
                    WithStackTrace().
                    Submit();
				}

            // Monitoring ...

            switch(status)
                {
                // Statuses other than Created and Completed go only to the trace above and leave
                // the counters unchanged.
                case IoContextStatusCode.Created:

                    // Stats ...

                    Interlocked.Increment(ref _totalcount);
                    Interlocked.Increment(ref _activecount);
                    break;

                case IoContextStatusCode.Completed:

                    // Stats ...

                    Interlocked.Decrement(ref _activecount);
                    if(error != null) Interlocked.Increment(ref _failedcount);
                    break;
                }
            }

        private static readonly Lazy<IoContextMonitor>  _instance = new (() => new IoContextMonitor());

        private long  _totalcount;
        private long  _activecount;
        private long  _failedcount;

        #endregion
        }
    }
