/*
 * Runs background jobs fetched from the database as a state machine. Start, or a Synchronize call
 * while Idle, enters Fetching, which reads jobs on a pool thread. A non-empty result fills a queue
 * and enters Working, which runs the jobs one at a time on pool threads and fetches again once the
 * queue empties. An empty fetch or a fetch error ends the round in Idle. Worker threads hand
 * results back only by queuing events, so state, the job queue and LastFetched change only inside
 * event handlers. Synchronize callers are released when a round ends, and disposal waits for
 * in-flight work before reaching Final.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using Common.Statistics;

using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;
using DRATAVEL.SQL;

namespace DRATAVEL.Jobs
{
    public class CUBE4453JobManager : StatefulObject
    {
        /// <summary>
        /// Idle: the last fetch found no jobs or failed; a later Synchronize starts a new round
        /// from here.
        /// </summary>
        private class Idle : StateBase
        {
        }

        /// <summary>
        /// Fetching: a FetchWork task is in flight and will answer with FetchCompleteEvent or
        /// ErrorEvent.
        /// </summary>
        private class Fetching : StateBase
        {
        }

        /// <summary>
        /// Working: jobs from the last fetch sit in _jobqueue, with at most one ExecuteWork task
        /// running at a time.
        /// </summary>
        private class Working : StateBase
        {
        }

        private class StartEvent : EventBase
        {
        }

        private class ExecuteNextEvent : EventBase
        {
        }

        private class FetchCompleteEvent : EventBase
        {
            public JobStatusCollection Result { get; }

            public FetchCompleteEvent(JobStatusCollection result)
            {
                Result = result;
            }
        }

        private class ExecuteCompleteEvent : EventBase
        {
            public Exception Error { get; }
            public JobResult Result { get; }

            public ExecuteCompleteEvent(Exception error, JobResult jr)
            {
                Error = error;
                Result = jr;
            }
        }

        /// <summary>
        /// Carries the task a Synchronize caller awaits; it is completed either when the parked
        /// waiters in _syncwaiters are released or immediately when it can't be parked.
        /// </summary>
        private class SynchronizeEvent : WaitableEventTaskBase<int>
        {
        }

        private class DisposeEvent : WaitableEventTaskBase<int>
        {
        }

        private class ErrorEvent : EventBase
        {
            public Exception Error { get; }

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Maps job type names to job classes; shared by all instances and grown by
        /// GetJobRuntimeType under a lock on the map itself.
        /// </summary>
        private static readonly Dictionary<string, Type> _jobtypemap =
            new Dictionary<string, Type>
            {
                {"PolicyCollect", typeof(Policies.PolicyCollect)},
                {"ContentCleanup", typeof(Content.ContentCleanup)},
            };

        public Func<IDbConnection> GetConnection => Dispatcher.GetConnection;
        public IAuthorizationTicket Ticket { get; }
        protected IDRATAVELDA Database => _database.Value;
        protected IWebDispatcher Dispatcher { get; }
        protected DateTime LastFetched { get; private set; }
        protected TimerScheduler Scheduler { get; }
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CUBE4453JobManagerVerboseTraceFlag));

        /// <summary>
        /// Built on first use, normally by the first fetch, with the job-manager ticket and the
        /// dispatcher's connection factory.
        /// </summary>
        private readonly Lazy<IDRATAVELDA> _database;
        private readonly WaitableEventQueue<SynchronizeEvent> _syncwaiters;
        private readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
        private readonly Queue<JobStatus> _jobqueue;
        /// <summary>
        /// Set when Dispose arrives during Fetching or Working; the next completion handler then
        /// goes to Final instead of continuing.
        /// </summary>
        private bool _wasdisposed;

        /// <summary>
        /// Nothing runs until Start is called; before that, Synchronize fails because the state is
        /// still Initial.
        /// </summary>
        public CUBE4453JobManager(IWebDispatcher dispatcher)
        {
            Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            Scheduler = new TimerScheduler();

            Ticket = new AuthorizationTicket { UserName = "job-manager" };
            _database = new Lazy<IDRATAVELDA>(() => new DRATAVELDatabaseAccessor(GetConnection, Ticket, null));
            _jobqueue = new Queue<JobStatus>();
            _syncwaiters = new WaitableEventQueue<SynchronizeEvent>();
            _disposewaiters = new WaitableEventQueue<DisposeEvent>();

            AddHandler<StartEvent>(ProcessStart);
            AddHandler<FetchCompleteEvent>(ProcessFetchComplete);
            AddHandler<ExecuteNextEvent>(ProcessExecuteNext);
            AddHandler<ExecuteCompleteEvent>(ProcessExecuteComplete);
            AddHandler<ErrorEvent>(ProcessError);

            AddHandler<SynchronizeEvent>(ProcessSynchronize);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(CUBE4453JobManagerEventsTraceFlag));

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is Fetching)
            {
                // The fetch runs off the handler and reports back only through a queued event.
                Task.Factory.StartNew(FetchWork);
            }
            else if (snew is Working)
            {
                // Queued rather than handled directly, so the first job starts from the event
                // queue like every later one.
                QueueEvent<ExecuteNextEvent>(new ExecuteNextEvent());
            }
            else if (snew is Idle)
            {
                // Idle after an empty fetch means every fetched job has run, so parked Synchronize
                // calls succeed.
                _syncwaiters.Complete(null);
            }
            else if (snew is Final)
            {
                // Dispose waiters are released before base disposal so the blocking Wait in
                // Dispose can return; Synchronize callers still parked fail as in Final.
                _syncwaiters.Complete(new InvalidOperationException($"E4454-03: cannot synchronize in state [{snew}]."));
                _disposewaiters.Complete(null);
                base.Dispose(true);
            }
        }

        private void ProcessStart(StartEvent e)
        {
            // Only the first Start leaves Initial; later calls are ignored.
            if (State is Initial)
            {
                SetState(new Fetching());
            }
        }

        private void ProcessFetchComplete(FetchCompleteEvent e)
        {
            if (State is Fetching)
            {
                // A dispose that arrived during the fetch ends here, and the fetched jobs are
                // never queued.
                if (_wasdisposed)
                {
                    SetState(new Final());
                }
                else
                {
                    // Example: a fetch returning two jobs queues both and runs them in order, then
                    // Working fetches again; only a fetch with zero jobs leads to Idle.
                    if (e.Result.Jobs != null && 0 < e.Result.Jobs.Count)
                    {
                        foreach (var job in e.Result.Jobs)
                        {
                            _jobqueue.Enqueue(job);
                        }

                        SetState(new Working());
                    }
                    else
                    {
                        SetState(new Idle());
                    }
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessExecuteNext(ExecuteNextEvent e)
        {
            if (State is Working)
            {
                // Disposal between jobs leaves any jobs still in the queue unrun.
                if (_wasdisposed)
                {
                    SetState(new Final());
                }
                else if (0 < _jobqueue.Count)
                {
                    var job = _jobqueue.Dequeue();
                    // Moves the fetch cursor to this job's due time before it runs, so the next
                    // JobFetch looks after it.
                    LastFetched = job.DueTime;
                    Task.Factory.StartNew(() => ExecuteWork(job));
                }
                else
                {
                    // Queue drained: fetch again; only an empty fetch ends the round in Idle.
                    SetState(new Fetching());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessExecuteComplete(ExecuteCompleteEvent e)
        {
            if (State is Working)
            {
                if (_wasdisposed)
                {
                    SetState(new Final());
                }
                else
                {
                    // ExecuteWork has already reported the job's outcome; this only moves on to
                    // the next job.
                    QueueEvent<ExecuteNextEvent>(new ExecuteNextEvent());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            if (State is Fetching)
            {
                // A failed fetch ends the round: the waiting callers get its error, and the next
                // Synchronize fetches again.
                _syncwaiters.Complete(e.Error);
                // A dispose that arrived during the failed fetch ends in Final instead of Idle.
                SetState(_wasdisposed ? new Final() : new Idle());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessSynchronize(SynchronizeEvent e)
        {
            var queued = false;
            Exception error = null;

            try
            {
                // From Idle, a Synchronize starts a new round, and the caller stays parked until
                // that round ends.
                if (State is Idle)
                {
                    SetState(new Fetching());
                }

                if (State is Fetching || State is Working)
                {
                    _syncwaiters.Enqueue(e);
                    queued = true;
                }
                else
                {
                    // Initial, before Start, and Final land here.
                    throw new InvalidOperationException($"E4454-03: cannot synchronize in state [{State}].");
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // An event that was not parked is completed here, carrying the thrown error if there
            // was one, so its caller is not left waiting.
            if (!queued)
            {
                e.Complete(error);
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            var queued = false;

            // With work in flight, disposal is deferred: the flag sends the next completion
            // handler to Final, and entering Final releases this waiter.
            if (State is Working || State is Fetching)
            {
                queued = _disposewaiters.Enqueue(e);
                _wasdisposed = true;
            }
            else if (!(State is Final))
            {
                // Initial and Idle have nothing running, so Final is entered at once.
                SetState(new Final());
            }

            if (!queued)
            {
                e.Complete(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            EnsureNotProcessing();

            // Blocks until the dispose event completes; with work in flight, that happens only
            // after the current fetch or job finishes and Final is entered.
            QueueEvent<DisposeEvent>(new DisposeEvent()).Wait();
        }

        public void Start()
        {
            QueueEvent<StartEvent>(new StartEvent());
        }

        public Task Synchronize()
        {
            return QueueEvent<SynchronizeEvent>(new SynchronizeEvent()).Task;
        }

        private void FetchWork()
        {
            try
            {
                // LastFetched holds DateTime's default until the first job has run, so the first
                // fetch starts from the earliest time.
                var sc = Database.JobFetch(LastFetched, 1);
                Trace(false, $"M4453-06: CUBE job FETCH after {LastFetched.ToString("O")} found {sc.Jobs?.Count ?? 0} job(s).", ObjectDebugFormatter.ToDebugString(sc));
                QueueEvent<FetchCompleteEvent>(new FetchCompleteEvent(sc));
            }
            catch (Exception ex)
            {
                Warning(true, "W4453-07: CUBE job FETCH failed: " + ex.Message, ex);
                // A failed fetch becomes an ErrorEvent, which is handled only in Fetching and ends
                // the round.
                QueueEvent<ErrorEvent>(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// Runs one job on a pool thread; both stages catch exceptions, and ExecuteCompleteEvent is
        /// queued after either outcome so the Working loop moves on.
        /// </summary>
        private async void ExecuteWork(JobStatus job)
        {
            JobResult result = null;
            Exception error = null;

            var perfe = new PerformanceEvent($"CUBE.Job.{job.JobType}");

            try
            {
                Trace(Verbose, $"M4715-06: CUBE job {job.JobID} [{job.JobType}] execute ...");

                var jobo = CreateJobObject(job.JobType);
                var jc = new JobContext()
                {
                    Database = Database,
                    Dispatcher = Dispatcher,
                    Status = job
                };

                result = new JobResult()
                {
                    JobID = job.JobID
                };

                // A failing job is still reported: its summary goes into ErrorMessage and
                // JobReport still runs.
                try
                {
                    await jobo.Execute(jc);
                }
                catch (Exception ex)
                {
                    ex = ex.PruneToSignificant();
                    Warning(true, "W4453-08: CUBE job EXECUTE error: " + ex.Message, ex);
                    result.ErrorMessage = ex.ToSummaryString();
                }

                Database.JobReport(result);
            }
            catch (Exception ex)
            {
                // Reached when the job object can't be created or JobReport fails, so the job goes
                // unreported and the performance key names the error; e.g. an unresolvable type
                // Foo gives key CUBE.Job.Foo.NotSupportedException.
                error = ex.PruneToSignificant();
                Warning(true, "W4453-09: CUBE job task error: " + error.Message, error);
                perfe = new PerformanceEvent($"CUBE.Job.{job.JobType}.{error.GetType().Name}");
            }
            finally
            {
                perfe.Dispose();
            }

            QueueEvent<ExecuteCompleteEvent>(new ExecuteCompleteEvent(error, result));
        }

        private Type GetJobRuntimeType(string jobtype)
        {
            Type jobtyper;

            // Failed resolutions are not cached, so an unknown name is tried again each time it
            // appears.
            lock (_jobtypemap)
            {
                if (!_jobtypemap.TryGetValue(jobtype, out jobtyper))
                {
                    if (PartialTypeResolver.TryResolve(jobtype, null, out jobtyper))
                    {
                        Trace(Verbose, $"M4715-02: CUBE job type {jobtype.Quote()} -> {jobtyper.FullName.SQLIDQuote()}");
                        _jobtypemap.Add(jobtype, jobtyper);
                    }
                }
            }

            // Example: PolicyCollect is found in the seeded map; a name neither mapped nor
            // resolvable leaves jobtyper null and throws.
            if (null == jobtyper)
            {
                throw new NotSupportedException($"E4453-06: CUBE job {jobtype.Quote()} was not supported.");
            }

            return jobtyper;
        }

        private ICUBE4453Job CreateJobObject(string jobtype)
        {
            ICUBE4453Job ret;

            var jtype = GetJobRuntimeType(jobtype);
            // Needs a public parameterless constructor and a type implementing ICUBE4453Job;
            // otherwise this throws into ExecuteWork's outer catch.
            ret = (ICUBE4453Job)Activator.CreateInstance(jtype);

            return ret;
        }
    }

    /// <summary>
    /// Bundle handed to each job: the manager's shared database accessor, the dispatcher and the
    /// fetched job status.
    /// </summary>
    public class JobContext
    {
        public IDRATAVELDA Database;
        public IWebDispatcher Dispatcher;
        public JobStatus Status;
    }
}
