using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using System.Diagnostics;
using System.Linq;

using Common;

using DORLERIA.Diagnostics;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.Diagnostics;
using DORLERIA.Streams.IO.Contexts;

namespace DORLERIA.Streams.IO {
    /// <summary>
    /// event data of a stream download request, collecting the repositories
    /// that can provide the stream.
    /// </summary>
    public class DownloadRequestEventArgs 
    {
        public RepositoryLocatorList Repositories 
            { get; }
        public byte[] StreamKey 
            { get; }

        public DownloadRequestEventArgs(byte[] streamkey) {
            StreamKey = streamkey;
            // The locator list is created here so handlers along the context chain can add to the
            // same list.
            Repositories = new RepositoryLocatorList(true);
            }
    }

    /// <summary>
    /// manages the I/O stream context which associates a defined scope with
    /// a number of parallel asynchronous stream I/O tasks and their lifetime.
    /// </summary>
    /// <remarks>
    /// <para>
    /// you can dispose an I/O context while the I/O tasks are still running.
    /// disposing the I/O context means that you are no longer interested in
    /// the result of the I/O tasks and you don't like to get a notification
    /// when all tasks are complete. 
    /// </para>
    /// </remarks>
    public abstract class IoContext : IDisposable 
    {
        /// <summary>
        /// Per thread, so contexts nest only on the thread that creates them; tasks running on
        /// other threads see no current context.
        /// </summary>
        private readonly static ThreadLocal<IoContext> _current = new ThreadLocal<IoContext>();

        private readonly HashSet<IIoDispatcherTask>
                    _tasks;

        private IoContext           _previous;
        private bool                _wasdisposed;

        /// <summary>
        /// gets the current IO context.
        /// </summary>
        public static IoContext Current => _current.Value;

        protected int ID { get; }

        public event DownloadRequestEventHandler DownloadRequest;

        public IoContext(
            string                      label   = null,
            IoContext                   parent  = null
            ) 
        {
            ID = ObjectIDFactory.Allocate();
            Label = label;
            // Without an explicit parent the context nests under the thread's current context.
            Parent = parent ?? _current.Value;
            // All task counting happens in the outermost context, so nested contexts share one
            // task set.
            Top = Parent == null ? this : Parent.Top;

            Check(Top != null);

            // The previous context is restored on Dispose, so contexts must be disposed in reverse
            // order of creation on the same thread.
            _previous = _current.Value;
            _current.Value = this;

            _tasks = new HashSet<IIoDispatcherTask>();

            Trace(Verbose,$"M4304-02: ctor "+(Parent != null ? $"[{Parent}]" : null),
                Log.GetStackTrace());

            IoContextMonitor.Report(this,IoContextStatusCode.Created,null);
        }

        public string Label { get; }

        protected IoContext Parent { get; }
        protected IoContext Top { get; }

        public int NestingLevel
            => Parent == null ? 0 : 1+Parent.NestingLevel;

        public bool IsTop => this == Top;

        protected bool Verbose
            => ClassTrace.IsTraceEnabled(typeof(AONIOContextTraceFlag));

        protected bool ShowDownload
            => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryDownloadTraceFlag));

        public override string ToString() => $"SIO({ID}, {Label})";

        [Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition){
                Log.CreateDebug()
                    .WithHeader($"[{this,-30}] {message}")
                    .WithData(data)
                    .Submit();
            }
        }

        protected void Check(bool condition,string message = null)
        {
            if (!condition){
                throw new ApplicationException(message ?? "M4315-09: I/O context check.");
            }
        }

        /// <summary>
        /// release the resource held by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Locking the task set orders disposal against TaskReport, so the Disposed report is
            // issued before any later Completed report.
            lock (_tasks){
                if (!_wasdisposed){
                    _wasdisposed = true;
                    // Reset even while tasks still run; those tasks keep their context reference
                    // through task.CIO.
                    _current.Value = _previous;

                    Trace(Verbose,$"M4304-05: disposing with {_tasks.Count} tasks.");

                    // With no open tasks the context reports Completed at once; otherwise Disposed,
                    // and Completed follows when the last task reports.
                    IoContextMonitor.Report(this,
                        _tasks.Count == 0
                        ? IoContextStatusCode.Completed
                        : IoContextStatusCode.Disposed,
                        null);
                }

                Trace(Verbose,$"M4304-02: disposed");
            }
        }

        /// <summary>
        /// gets an ordered sequence of I/O context's ancestors that are of specified
        /// type. the list is ordered by nesting level, the first element retrieved is
        /// the closest I/O context ancestor.
        /// </summary>
        public static IEnumerable<T> GetAncestors<T>()
        {
            // Walks from the thread's current context to the outermost, so the nearest ancestor
            // comes first.
            for (IoContext current = Current; current != null; current = current.Parent){
                if (current is T ancestor){
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// add task to current I/O context (if any). this function throws an exception
        /// if no current context is available.
        /// </summary>
        /// <param name="task">the task to add.</param>
        public static void AddTask(IIoDispatcherTask task)
        {
            IoContext ioc = Current;
            if (ioc != null){
                ioc.RegisterTask(task);
            }
            else {
                throw new NotSupportedException("E4304-06: I/O context unavailable.");
            }
        }

        public static FragmentationParameters GetDefaultFragmentationParameters() 
            => new FragmentationParameters();

        /// <summary>
        /// The nearest write context with fragmentation settings wins; defaults apply when none has
        /// any.
        /// </summary>
        public static FragmentationParameters GetFragmentationParameters()
            => GetAncestors<RepositoryWriteContext>()
                .Select(e => e.Fragmentation)
                .OfType<FragmentationParameters>()
                .FirstOrDefault()
                ?? GetDefaultFragmentationParameters();

        #region ILowLevelIoContext

        public void RegisterTask(IIoDispatcherTask task)
        {
            // Re-registering is only logged; the task is then moved to this context and added
            // again at the top.
            if (task.CIO != null){
                Log.CreateRestraint().WithHeader($"R4316-02: @RegisterTask task [{task}] was already registered.").WithStackTrace().Submit();
            }

            task.CIO = this;
            Top.TaskAdd(task);
        }

        public void ReportTask(IIoDispatcherTask task, Exception error = null)
        {
            Top.TaskReport(task,error);
        }

        public DownloadRequestEventArgs TriggerDownloadRequest2(byte[] streamkey)
        {
            List<IoContext> lst = new List<IoContext>();
            DownloadRequestEventArgs e = new DownloadRequestEventArgs(streamkey);

            // Every context from this one to the outermost gets the request; one handler failing
            // does not stop the rest.
            for (IoContext ioc = this; ioc != null; ioc = ioc.Parent){
                try {
                    ioc.ProcessDownloadRequest(e);
                }
                catch (Exception ee){
                    Log.CreateWarning().WithHeader($"W4313-05: context [{ioc}] download handler error ignored:")
                        .WithData(ee)
                        .Submit();
                }
                lst.Add(ioc);
            }

            if (Verbose){
                Log.Create(e.Repositories.Count == 0
                    ? LogSeverity.Debug
                    : LogSeverity.Information)
                    .WithHeader($"M4313-57: stream {streamkey.To20String()} context [{this}] download found {e.Repositories.Count} locations:")
                    .WithFormattedData(e)
                    .WithData(lst.ToSeparatorList("\n"))
                    .WithStackTrace()
                    .Submit();
            }

            return e;
        }

        #endregion

        #region TopIoContext

        private void TaskAdd(IIoDispatcherTask task)
        {
            // Only the outermost context holds tasks.
            Check(this == Top);

            lock (_tasks){
                _tasks.Add(task);
            }
        }

        private void TaskReport(IIoDispatcherTask task, Exception error)
        {
            lock (_tasks){
                // Only the first report of a task counts; reports for unknown or already removed
                // tasks are ignored.
                if (_tasks.Remove(task)){
                    if (_tasks.Count == 0){
                        Trace(Verbose,$"M4304-07: all tasks completed.");

                        // if: if the context was already disposed then we need
                        // to send a notification now that the processing is
                        // complete. otherwise it's the application-level calling
                        // convention to continue to use until .Dispose() is called.
                        //
                        // don't change this, unit tests rely on the fact that
                        // complete IO context PROBES by definition arrive after
                        // closed IO context probes.

                        if (_wasdisposed){
                            // The error reported is that of the last task to finish; earlier task
                            // errors are not passed here.
                            IoContextMonitor.Report(this,
                                IoContextStatusCode.Completed,
                                error);
                        }
                    }
                }
            }
        }

        protected virtual void ProcessDownloadRequest(DownloadRequestEventArgs result)
        {
            if (DownloadRequest != null){
                Trace(Verbose,$"U4305-02: stream {result.StreamKey.To20String()} download request [{this}] ...");
                DownloadRequest.Invoke(this,result);
            }
        }

        #endregion
    }
}
