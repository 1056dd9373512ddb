/*
 * Runs import actions as background tasks with a cap on how many run at once, and lets a caller
 * block until all queued work is done. Queue counts the action and resets the completion signal
 * under a lock, then posts an event. The worker's own state machine moves the action to a pending
 * queue and starts tasks up to the threshold of three. When a task finishes, the worker reports
 * the outcome to the import context and starts more tasks. CheckComplete sets the signal only when
 * nothing is queued, pending or running.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using QUASADEX.Interfaces;
using QUASADEX.Diagnostics;

using Common;

namespace QUASADEX.Catalog.Import
{
    internal abstract class ImportAction
    {
        /// <summary>
        /// The worker discards the return value, and only a thrown exception reaches the result
        /// report.
        /// </summary>
        public abstract bool Execute();
    }

    internal class ImportWorker
    {
        public ImportWorker(ICatalogImportContext context)
        {
            _context = context;
            // Starts signaled, so WaitComplete returns at once if nothing was ever queued.
            _completed = new ManualResetEvent(true);

            _threshold = 3;

            _pendingactions = new Queue<ImportAction>();
            _workingactions = new HashSet<ImportAction>();

            _machine = new EventStateMachine<Object, Object>(null);

            _machine.AddHandler<EnqueueActionEvent>(ProcessEnqueueAction);
            _machine.AddHandler<ActionResultEvent>(ProcessActionResult);
        }

        private void ProcessEnqueueAction(EnqueueActionEvent e)
        {
            lock (_syncroot)
            {
                // The count is decremented only once the event is handled, so between Queue and
                // this point it stops CheckComplete from signalling completion early.
                _queuedcount--;
            }
            _pendingactions.Enqueue(e.Action);
            TriggerActions();
        }

        private void TriggerActions()
        {
            ImportAction ia;

            while (_workingactions.Count < _threshold && _pendingactions.Any())
            {
                ia = _pendingactions.Dequeue();

                // HashSet.Add returns false for an action that is already running, so the same
                // instance dequeued again while active is dropped rather than started twice.
                if (_workingactions.Add(ia))
                {
                    // Copied into a local so each continuation reports the action that its own
                    // task ran.
                    ImportAction current = ia;
                    Task t = new Task(() => RunAction(current));

                    // The continuation runs on success or failure, with i.Exception null on
                    // success and an AggregateException on failure, and the result is handled
                    // through the machine rather than on the task thread.
                    t.ContinueWith(i => 
                        _machine.QueueEvent(new ActionResultEvent(current, i.Exception)));

                    t.Start();
                }
            }

            CheckComplete();
        }
        private void CheckComplete()
        {
            lock (_syncroot)
            {
                // If we are working or waiting, we are incomplete:
                if(_workingactions.Any() || _pendingactions.Any() || _queuedcount > 0)
                {
                    _completed.Reset();
                }
                else // Any threads waiting, for completion can resume:
                {
                    _completed.Set();
                }
            }
        }
        private void ProcessActionResult(ActionResultEvent e)
        {
            // Only actions still tracked as working are reported, so each started action gets one
            // result.
            if (_workingactions.Remove(e.Action))
            {
                _context.ReportActionResult(e.Action, e.Error);
            }

            TriggerActions();
        }

        private void RunAction(ImportAction action)
        {
            action.Execute();
        }
        private class EnqueueActionEvent
        {
            public readonly ImportAction Action;

            public EnqueueActionEvent(ImportAction action)
            {
                Action = action;
            }
        }

        private class ActionResultEvent
        {
            public readonly ImportAction Action;
            public readonly System.Exception Error;

            public ActionResultEvent(ImportAction action, System.Exception error)
            {
                Action = action;
                Error = error;
            }
        }

        public void Queue(ImportAction action)
        {
            lock (_syncroot)
            {
                _queuedcount++;
                // The signal is reset before the event is posted, so a WaitComplete that overlaps
                // this call cannot see completion that is already stale.
                _completed.Reset();
            }
            _machine.QueueEvent(new EnqueueActionEvent(action));
        }

        internal void WaitComplete()
        {
            _completed.WaitOne();
        }

        private readonly ManualResetEvent _completed;

        private readonly Queue<ImportAction> _pendingactions;
        private readonly HashSet<ImportAction> _workingactions;

        private readonly ICatalogImportContext _context;
        private readonly EventStateMachine<Object, Object> _machine;

        private readonly Object _syncroot = new Object();
        private int _queuedcount;
        private readonly int _threshold;
    }
}
