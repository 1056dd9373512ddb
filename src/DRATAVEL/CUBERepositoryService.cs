/*
 * Runs the DRATAVEL host program as a Windows service. The host is built lazily on first access
 * and flagged as running as a service. OnStart runs it with the Arguments property, and OnStop
 * disposes it. Start errors are logged and rethrown, while errors on the worker-thread path are
 * only logged.
 */
using System;
using System.ServiceProcess;
using Common;

namespace DRATAVEL
{
    internal class CUBERepositoryService : ServiceBase
    {
        public CUBERepositoryService()
        {
            // The host program is built only when Program is first read, so constructing the
            // service does no host work.
            this._program = new Lazy<DRATAVELHostProgram>(this.ValidateHostProgram);
            this.WorkerThread = new System.Threading.Thread(this.ThreadMain);
            // A foreground thread keeps the process alive for as long as it runs.
            this.WorkerThread.IsBackground = false;
            this.StopSignal = new System.Threading.ManualResetEvent(false);
        }

        public DRATAVELHostProgram Program => this._program.Value;
        protected System.Threading.ManualResetEvent StopSignal { get; }
        protected System.Threading.Thread WorkerThread { get; }

        private readonly Lazy<DRATAVELHostProgram> _program;

        public string[] Arguments { get; set; }

        #region Trace

        /// <summary>
        /// Trace uses this name, left-aligned and padded to 30 characters, as the header tag of
        /// each entry.
        /// </summary>
        public override string ToString() => this.GetType().Name;

        /// <summary>
        /// Builds and submits a log entry only when condition is true, attaching data as the
        /// entry's payload.
        /// </summary>
        protected void Trace(bool condition, Common.LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Common.Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        private void TraceStatus(string statustext)
        {
            this.Trace(true, Common.LogSeverity.Report
                , $"M4834-10: CUBE repository service {this.ServiceName.Quote()} {statustext}");
        }

        #endregion

        #region Implementation

        private DRATAVELHostProgram ValidateHostProgram()
        {
            var host = new DRATAVELHostProgram();
            host.IsRunningAsService = true;
            return host;
        }

        #endregion

        #region ServiceBase

        protected override void OnStart(string[] args)
        {
            // The logged arguments come from the Arguments property, the same values passed to Run
            // below.
            this.Trace(true, Common.LogSeverity.Report,
                $"M4834-09: service starting, start arguments: {this.Arguments.ToSeparatorList(" ")} ..."
            );

            base.OnStart(args);
            try
            {
                this.Program.Run(this.Arguments);

                this.TraceStatus("running.");
            }
            catch(Exception ex)
            {
                this.Trace(true, Common.LogSeverity.Error
                    , "E4834-13: CUBE repository service start error:\n" + ex.ToSummaryString(), ex);

                // Rethrowing after logging makes OnStart fail, so the service is not reported as
                // started.
                throw;
            }
        }

        protected override void OnStop()
        {
            this.TraceStatus("stopping ...");

            // Reading Program here creates a host if none exists yet, and that host is then
            // disposed at once.
            this.Program.Dispose();
            base.OnStop();

            this.TraceStatus("stopped ...");
        }

        #endregion

        #region Service step

        /// <summary>
        /// Runs the host, then blocks this thread on StopSignal until it is set. Exceptions from
        /// either step are logged and end the thread without rethrowing.
        /// </summary>
        private void ThreadMain()
        {
            try
            {
                this.Program.Run(this.Arguments);
                this.StopSignal.WaitOne();
            }
            catch(Exception ex)
            {
                this.Trace(true, Common.LogSeverity.Error
                    , "E4834-12: CUBE repository service error:\n" + ex.ToSummaryString(), ex);
            }
        }
        #endregion
    }
}
