/*
 * Opens a key store on demand. An OpenEvent in Initial or Failed moves the entry to Opening, and
 * entering Opening starts OpenWork on a task. OpenWork asks the parent supervisor for a handle and
 * queues an OpenResultEvent, whose handler moves the entry to Opened or Failed. OpenEvents that
 * arrive while Opening are parked and completed only when OnStateChanged sees Opened or Failed, so
 * concurrent callers share one open attempt. In Opened, an OpenEvent is answered at once with the
 * existing handle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Common;

using QUASADEX.Interfaces;

using Security;

using static QUASADEX.Security.Implementation.KSEntry.KeyStoreEntry00Abstract;

namespace                   QUASADEX.Security.Implementation.KSEntry
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    internal abstract class     KeyStoreEntry02Open: KeyStoreEntry01State
    {
        /// <summary>
        /// OpenEvents waiting for the open in progress; they stay uncompleted until the entry
        /// leaves Opening for Opened or Failed.
        /// </summary>
        private readonly WaitableEventQueue<OpenEvent> _openwaiters;

        protected                   KeyStoreEntry02Open()
        {
            _openwaiters = new WaitableEventQueue<OpenEvent>();
            AddHandler<OpenResultEvent>(ProcessOpenResult);
        }

        /// <summary>
        /// Null in every state other than Opened.
        /// </summary>
        public override IKeyStoreHandle Handle { get { return (State as Opened)?.Handle; } }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            
            if(snew is Opening)
            {
                // The open runs in a separate task instead of inside the handler; its outcome
                // returns only as a queued OpenResultEvent, so the state is changed by event
                // handling and not by the task.
                new Task(OpenWork).Start();
                return;
            }

            if(snew is Opened s)
            {
                // Each parked waiter receives the new handle in Result and is completed without
                // error.
                _openwaiters.Complete(null, delegate(OpenEvent e) { e.Result = s.Handle; });
                return;
            }

            if(snew is Failed f)
            {
                // Parked waiters are completed with the error that ended the attempt.
                _openwaiters.Complete(f.Error, null);
            }
        }

        protected override void ProcessOpen(OpenEvent e)
        {
            Exception   error = null;
            bool        wait  = false;

            try
            {
                if(State is Initial)
                {
                    SetState(new Opening());
                }
                else if(State is Failed)
                {
                    // A failed entry retries: the next OpenEvent starts a new attempt just as it
                    // would from Initial.
                    SetState(new Opening());
                }

                // Checked after the possible transition above, so an event that has just started
                // the open falls through to the Opening branch and waits.
                if(State is Opened)
                {
                    e.Result = Handle;
                }
                else if(State is Opening)
                {
                    _openwaiters.Enqueue(e);
                    wait = true;
                }
                else
                {
                    // Reached for any state other than the four handled above.
                    throw new InvalidOperationException("E2142-20: [" + this + "] key-store cannot open in state [" + State + "].");
                }
            }
            catch(Exception ex)
            {
                error = ex;
            }

            if(wait)
            {
                // Do not release event synchronization; OnStateChange releases.
            }
            else
            {
                e.Complete(error);
            }
        }

        private void ProcessOpenResult(OpenResultEvent e)
        {
            // A result that arrives when the entry is no longer Opening is only logged as
            // unhandled.
            if(State is Opening)
            {
                if(e.Error == null)
                {
                    // Opened requires a non-null handle; a null handle with no error makes its
                    // constructor throw here.
                    SetState(new Opened(e.Handle));
                }
                else
                {
                    SetState(new Failed(e.Error));
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void OpenWork()
        {
            Exception   error  = null;
            IKeyStoreHandle  handle = null;

            try
            {
                // Any exception from creating the handle is captured and reported as the result
                // instead of escaping the task.
                handle = Parent.CreateHandle(Locator);
            }
            catch(Exception ex)
            {
                error = ex;
            }

            QueueEvent(new OpenResultEvent(handle, error));
        }
    }
}
