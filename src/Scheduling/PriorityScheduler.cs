/*
 * A priority scheduler that runs queued actions on a small, growable pool of background worker
 * threads. Schedule puts a WorkItem in a per-priority queue and calls FlushQueues, which starts a
 * thread when none is idle and then hands items from the lowest-numbered queue to idle threads.
 * Each worker waits on its own event, runs its item, and calls ReportIdle, which either returns it
 * to the idle stack and flushes again or lets it exit when no work is waiting. One lock guards the
 * queue lists and thread sets, and both the scheduling caller and the workers take it.
 */
using Common;
using Scheduling.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace Scheduling
{
    public abstract class Scheduler
    {
        #region Public Type: Singleton

        /// <summary>
        /// The PriorityScheduler is created on first access to Instance.
        /// </summary>
        static readonly Lazy<Scheduler> _instance = new Lazy<Scheduler>(() => new PriorityScheduler());
        public static Scheduler Instance => _instance.Value;

        #endregion

        #region Public Utilities

        public static bool ShowVerbose = false;

        /// <summary>
        /// Work queued without a priority goes to the Lowest queue and runs after all other waiting
        /// work.
        /// </summary>
        public static void QueueWork(Action action, Priority prio = Priority.Lowest) => Instance.Schedule(new WorkItem(action, prio));

        #endregion
        #region Protected: Constructors

        protected Scheduler()
        {
        }

        #endregion

        #region Public Members

        public abstract void Schedule(WorkItem item);
        public abstract SchedulerQueueInfo[] GetStatus();

        #endregion
    }
    internal class PriorityScheduler : Scheduler
    {
        #region Public Constants

        /// <summary>
        /// Only the threshold for overflow logging: a queue holding more items than this logs a
        /// warning, but enqueuing is never refused.
        /// </summary>
        public const int LimitOfQueuedItems = 32;

        #endregion

        #region Private Fields

        /// <summary>
        /// Guards _queues, _idlequeues, _threads and _idlethreads; worker threads take it in
        /// ReportIdle, as does Schedule on the caller's thread.
        /// </summary>
        readonly object _syncroot = new object();

        /// <summary>
        /// Only queues that hold waiting items, sorted by priority so First() is the most urgent.
        /// </summary>
        readonly SortedList<Priority, WorkQueue> _queues;
        /// <summary>
        /// Every queue ever created, kept after it empties so it is reused and still appears in
        /// GetStatus.
        /// </summary>
        readonly SortedList<Priority, WorkQueue> _idlequeues;
        readonly HashSet<WorkerThread> _threads;
        /// <summary>
        /// Workers waiting for work; a stack, so the most recently idled thread gets the next item.
        /// </summary>
        readonly Stack<WorkerThread> _idlethreads;

        readonly Lazy<int> _limitofworkerthreads;

        #endregion

        #region Construction

        public PriorityScheduler()
        {
            _queues = new SortedList<Priority, WorkQueue>();
            _idlequeues = new SortedList<Priority, WorkQueue>();
            _limitofworkerthreads = new Lazy<int>(ValidateLimitOfWorkerThreads);
            _idlethreads = new Stack<WorkerThread>();
            _threads = new HashSet<WorkerThread>();
        }

        #endregion

        #region Private Properties

        private bool AreThreadsIdle => 0 < _idlethreads.Count;

        public int LimitOfWorkerThreads => _limitofworkerthreads.Value;

        #endregion

        #region Private Queue Class

        /// <summary>
        /// Priority ordered work queue
        /// </summary>
        [DebuggerDisplay("{Priority} {Count}")]
        private class WorkQueue
        {
            #region Construction

            public WorkQueue(Priority priority)
            {
                Queue = new Queue<WorkItem>();
                Priority = priority;
            }

            #endregion

            #region Private Properties

            /// <summary>
            /// Counts items dequeued, that is handed to a worker, over the queue's lifetime.
            /// </summary>
            public long TotalCount;
            public int Count => Queue.Count;
            Queue<WorkItem> Queue { get; }
            public Priority Priority { get; }
            public bool Overflow { get; private set; }
            /// <summary>
            /// High-water mark of waiting items, updated on each Enqueue.
            /// </summary>
            public int MaximumCount { get; private set; }

            public void Enqueue(WorkItem item)
            {
                Queue.Enqueue(item); MaximumCount = Math.Max(MaximumCount, Queue.Count);
                CheckOverflow();
            }

            public WorkItem Dequeue()
            {
                var item = Queue.Dequeue();
                CheckOverflow();
                TotalCount++;
                return item;
            }

            void CheckOverflow()
            {
                // With the limit of 32, the 33rd waiting item starts overflow, and dequeuing back
                // down to 32 ends it; only these transitions are logged.
                var overflow = LimitOfQueuedItems < Queue.Count;
                if (overflow != Overflow)
                {
                    Overflow = overflow;
                    OnOverflowChanged();
                }
            }

            void OnOverflowChanged()
            {
                if (ShowOverflow)
                    Log.Create(Overflow ? LogSeverity.Warning : LogSeverity.Information)
                        .WithHeader("M3704-08: scheduler queue [{0}] overflow {1}.", Priority, Overflow ? "started" : "ended")
                        .Submit();
            }
            #endregion
        }

        #endregion

        #region Private: Thread Wrapper Class

        /// <summary>
        /// Worker thread class
        /// </summary>
        private class WorkerThread
        {
            #region Construction

            public WorkerThread(PriorityScheduler parent)
            {
                Parent = parent;
                // A background thread, so waiting work does not keep the process alive.
                Thread = new Thread(Run);
                Thread.IsBackground = true;
                // The event must exist before Start, because Run waits on it at once.
                Signal = new AutoResetEvent(false);
                Thread.Start();
            }

            #endregion

            #region Public Properties

            private PriorityScheduler Parent { get; }
            public Thread Thread { get; }
            WorkItem Work { get; set; }
            AutoResetEvent Signal { get; }

            #endregion

            #region Public Methods

            public override string ToString() => $"{GetType().Name}({Thread.ManagedThreadId})";

            public void AssignWork(WorkItem work)
            {
                // Work is stored before the event is set so the woken thread runs this item.
                Work = work; Signal.Set();
            }

            #endregion
            #region Private Methods
            
            void Run()
            {
                while (Signal.WaitOne())
                {
                    Parent.Trace($"M3165-03: scheduler thread [{this}] run [{Work}] priority [{Work.Priority}] ...");

                    // Errors are caught and logged so one failing item does not end the worker.
                    using (var waitable = new SchedulerWaitableContext())
                        try { Work.DoWork(); }
                        catch (Exception error) { Log.CreateError().WithHeader($"E2948-25: scheduler workitem [{Work}] error [{error.GetType().Name}]:").WithData(error).Submit(); }

                    // False means no work is waiting or the idle stack is full, so the loop ends
                    // and the thread exits.
                    if (!Parent.ReportIdle(this))
                        break;

                    Parent.Trace($"M3704-06: scheduler thread [{this}] is idle.");
                }
            }

            #endregion
        }

        #endregion

        #region Private Methods

        private long _inqueue;
        private long _outqueue;

        /// <summary>
        /// The limit is fixed at 8; the processor count is only reported in the log, which is
        /// written once, on first use of LimitOfWorkerThreads.
        /// </summary>
        private int ValidateLimitOfWorkerThreads()
        {
            var processorcount = Environment.ProcessorCount;
            var retval = 8;
            Log.Create(LogSeverity.Report).WithHeader($"M3704-07: using {retval} scheduler threads on {processorcount} cpu(s).").Submit();
            return retval;
        }

        #region Trace Methods

        protected bool Verbose => Scheduler.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(PriorityScheduler));

        protected static bool ShowOverflow => Scheduler.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(SchedulerOverflowTraceFlags));

        /// <summary>
        /// In builds without DEBUG, calls to Trace, including building their message strings, are
        /// removed entirely.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void Trace(string message)
        {
            if (Verbose)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        #endregion

        #endregion

        #region Public Methods

        public override void Schedule(WorkItem item)
        {
            lock (_syncroot)
            {
                // GetQueue takes the same lock again, which is allowed because Monitor locks are
                // reentrant on one thread.
                GetQueue(item.Priority, true).Enqueue(item);
                FlushQueues();
            }
        }

        public override SchedulerQueueInfo[] GetStatus()
        {
            // Built from _idlequeues, so emptied queues are listed too, in priority order, with
            // WaitingCount 0.
            lock (_syncroot)
                return _idlequeues.Select(q => new SchedulerQueueInfo() { Priority = q.Key, WaitingCount = q.Value.Count, MaximumCount = q.Value.MaximumCount, TotalCount = q.Value.TotalCount }).ToArray();
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Report that thread is idle
        /// </summary>
        private bool ReportIdle(WorkerThread thread)
        {
            bool retval;
            lock (_syncroot)
            if ((0 < _queues.Count) && (_idlethreads.Count < LimitOfWorkerThreads))
            {
                // FlushQueues may hand work straight back to this same thread; its event is then
                // already set, so its next WaitOne returns at once.
                _idlethreads.Push(thread); FlushQueues();
                retval = true;
            }
            else 
            {
                retval = false;
                Trace($"M3672-07: scheduler thread [{thread}] terminates ...");
                _threads.Remove(thread);
            }

            return retval;
        }
        /// <summary>
        /// Assign queued tasks to threads
        /// </summary>
        private void FlushQueues()
        {
            // At most one new thread per call, and only when work waits, none is idle and fewer
            // than 8 exist.
            if ((0 < _queues.Count) && (_idlethreads.Count == 0) && (_threads.Count < LimitOfWorkerThreads))
            {
                var thread = new WorkerThread(this);
                _idlethreads.Push(thread); _threads.Add(thread);
                Trace($"M3672-07: scheduler thread [{thread}] allocated ({_threads.Count}, {_idlethreads.Count}).");
            }

            while ((0 < _idlethreads.Count) && (0 < _queues.Count))
            {
                // The lowest numeric priority comes first, so one busy urgent queue can keep lower
                // ones waiting.
                var queue = _queues.First();

                var work = queue.Value.Dequeue();
                // An empty queue leaves the active list so First() finds the next one, but it
                // stays in _idlequeues.
                if (queue.Value.Count == 0)
                    _queues.Remove(queue.Key);

                var thread = _idlethreads.Pop();
                thread.AssignWork(work); ;
            }
        }
        private WorkQueue GetQueue(Priority priority, bool create = false)
        {
            WorkQueue q;
            lock (_syncroot)
                if (!_queues.TryGetValue(priority, out q) & create)
                {
                    if (!_idlequeues.TryGetValue(priority, out q))
                    {
                        q = new WorkQueue(priority);
                        _idlequeues.Add(priority, q);
                    }

                    _queues.Add(priority, q);
                }

            return q;
        }

        #endregion
    }
}
