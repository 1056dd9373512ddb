/*
 * Runs a dynamically loaded FSP provider on a dedicated background thread and exposes its life
 * cycle as an event-driven state machine. Start, Stop and Dispose queue waitable events whose
 * tasks are parked in start and stop waiter queues and completed by the entry actions in
 * OnEnterState. Entering Starting launches the worker thread, which creates the provider lazily
 * and blocks in its Run. The provider's Started callback moves the object to Running, and Run
 * returning moves it to Stopped. Dispose stops a live service first and reaches Final only after
 * the worker has ended.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using Common;
using Common.Stateful;
using Common.Logging;

using DORLERIA.Diagnostics;
using DORLERIA.Interfaces;

namespace DORLERIA.Shell.Drivers.WinFSP
{
    /// <summary>
    /// WinFSP provider implementation
    /// </summary>
    internal class WinFSPServiceManager : StatefulObject, IDisposable
    {
        /// <summary>
        /// Reading this creates the provider on first access, so the first caller (normally the
        /// worker thread) pays for loading the type, and any load failure surfaces there.
        /// </summary>
        private IFspProvider Service => _service.Value;

        /// <summary>
        /// mount point
        /// </summary>
        public string DriveLetter { get; set; }

        public string ShareName { get; set; }

        private ICollectionManager Collections { get; }

        public WinFSPServiceManager(ICollectionManager workspace)
        {
            // Default mount point; set DriveLetter before the provider is first created, because
            // ValidateFspProvider copies it only at that moment.
            DriveLetter = "X:";

            Collections = workspace;

            _service = new Lazy<IFspProvider>(ValidateFspProvider);

            // A Thread can be started only once, which is why only the Initial to Starting
            // transition starts it; as a background thread it does not keep the process alive.
            _thread = new Thread(BackgroundWorker);
            _thread.IsBackground = true;

            AddHandler<StartEvent>(ProcessStart);

            AddHandler<ServiceStartingEvent>(ProcessServiceStarting);
            AddHandler<ServiceStartedEvent>(ProcessServiceStarted);
            AddHandler<ServiceTerminatedEvent>(ProcessServiceTerminated);

            AddHandler<StopEvent>(ProcessStop);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(AONFSPVerboseTraceFlag));

        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(AONFSPEventsTraceFlag));

        /// <summary>
        /// Factory for the lazy provider: resolves the implementation type, creates it through its
        /// parameterless constructor, hands it the collection manager and mount point, and
        /// subscribes to Started before Run is ever called.
        /// </summary>
        private IFspProvider ValidateFspProvider()
        {
            IFspProvider fsp;

            Type t = GetProviderRuntimeType();

            fsp = (IFspProvider)Activator.CreateInstance(t);
            fsp.Collections = Collections;
            fsp.MountPoint = DriveLetter;

            fsp.Started += OnServiceStarted;
            Trace(true, "M4645-26: DORLERIA using FSP provider [" + fsp + "] drive " + fsp.MountPoint.Quote() + ".");

            return fsp;
        }

        /// <summary>
        /// service callback
        /// </summary>
        private void OnServiceStarted(object sender, EventArgs e)
        {
            // Called from the provider's side; queuing the event moves the Starting to Running
            // change onto the object's own event handling instead of changing state from the
            // caller's thread.
            this.QueueEvent(new ServiceStartedEvent());
            return;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Blocks until ProcessDispose completes the event, which for a live service means
                // until the worker has ended; once ProcessDispose has set the flag, later calls
                // return without queuing.
                QueueEvent(new DisposeEvent()).Wait();
            }
            return;
        }

        public Task Start()
        {
            // The returned task completes when Running is entered, or ends with an error if the
            // service terminates first or Start is not allowed in the current state.
            WaitableEventTask<int> task = QueueEvent(new StartEvent());
            return task.Task;
        }

        public Task Stop()
        {
            WaitableEventTask<int> task = QueueEvent(new StopEvent());
            return task.Task;
        }

        /// <summary>
        /// Waiters parked here are completed together by OnEnterState, with or without an error
        /// depending on the state entered.
        /// </summary>
        private readonly Common.WaitableEventQueue<WaitableEvent> _startwaiters = new Common.WaitableEventQueue<WaitableEvent>();
        private readonly Common.WaitableEventQueue<WaitableEvent> _stopwaiters = new Common.WaitableEventQueue<WaitableEvent>();

        private readonly Lazy<IFspProvider> _service;
        private readonly Thread _thread;

        private bool _disposed;

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            // NOTE: this is a state entry action

            if (snew is Starting)
            {
                // Starting the worker is what eventually leads to Run and the provider's Started
                // callback.
                _thread.Start();
            }
            else if (snew is Running)
            {
                _startwaiters.Complete();
            }
            else if (snew is Stopping)
            {
                // Stop only asks Run to return; Stopped is entered later, when the worker queues
                // ServiceTerminatedEvent.
                Service.Stop(); // async method!
                return;
            }
            else if (snew is Stopped)
            {
                // Start callers still waiting here never saw Running, so they receive an error
                // while stop callers succeed.
                _startwaiters.Complete(new InvalidOperationException("FSP service terminated before it was running."));
                _stopwaiters.Complete();
            }
            else if (snew is Final)
            {
                // Any waiter left at disposal gets ObjectDisposedException before the base
                // resources are released.
                ObjectDisposedException error = new ObjectDisposedException("WinFSPServiceManager");

                _startwaiters.Complete(error);
                _stopwaiters.Complete(error);

                base.Dispose(true);

                return;
            }
        }

        /// <summary>
        /// Disposal of a live service is deferred: the event waits in the stop queue until the
        /// worker ends, and ProcessServiceTerminated then adds Final because _disposed is set. In
        /// any other state the object goes to Final at once and the event completes here.
        /// </summary>
        private void ProcessDispose(DisposeEvent e)
        {
            bool enqueued = false;
            _disposed = true;

            // stop and wait

            if (State is Starting || State is Running)
            {
                this.SetState(new Stopping());
                // This waiter goes into the stop queue and is completed once the worker has ended;
                // the switch to Final follows then.
                enqueued = _stopwaiters.Enqueue(e);
            }

            // terminate

            if (!enqueued && !(State is Final))
            {
                this.SetState(new Final());
            }

            if (!enqueued)
            {
                e.Complete();
            }
        }

        /// <summary>
        /// Start is allowed from Initial, which launches the worker, or while Starting, where the
        /// caller just joins the waiters; a Start after Running has been reached, for example,
        /// completes its task with E4645-23.
        /// </summary>
        private void ProcessStart(StartEvent e)
        {
            bool enqueued = false;
            Exception error = null;

            try
            {
                if (State is Initial)
                {
                    SetState(new Starting());
                    enqueued = _startwaiters.Enqueue(e);
                }
                else if (State is Starting)
                {
                    enqueued = _startwaiters.Enqueue(e);
                }
                else
                {
                    throw new InvalidOperationException("E4645-23: FSP cannot start in state [" + (State?.ToString()) + "].");
                }
            }
            catch (Exception failure)
            {
                error = failure;
            }
            finally
            {
                if (!enqueued)
                {
                    // Events not parked in the waiter queue must be completed here, otherwise the
                    // caller's task would never finish.
                    e.Complete(error);
                }
            }

            return;
        }

        /// <summary>
        /// Only a Running service is stopped; in any other state, Starting included, the Stop task
        /// completes at once without an error and without stopping anything.
        /// </summary>
        private void ProcessStop(StopEvent e)
        {
            bool enqueued = false;

            if (State is Running)
            {
                this.SetState(new Stopping());
                enqueued = _stopwaiters.Enqueue(e);
            }
            else
            {
                ReportUnhandledEvent(e);
            }

            if (!enqueued)
            {
                e.Complete();
            }

            return;
        }

        /// <summary>
        /// begin of service
        /// </summary>
        private void ProcessServiceStarting(ServiceStartingEvent e)
        {
            return;
        }

        private void ProcessServiceStarted(ServiceStartedEvent e)
        {
            // Started is acted on only while Starting; a callback arriving in another state is
            // just reported.
            if (State is Starting)
            {
                this.SetState(new Running());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessServiceTerminated(ServiceTerminatedEvent e)
        {
            // enter state triggers completion

            bool pending = _disposed && !(State is Final);

            // Stopped is entered whenever the worker ends; if disposal is waiting, Final follows
            // immediately so the dispose task and the object are both finished.
            this.SetState(new Stopped());

            if (pending)
            {
                this.SetState(new Final());
            }
        }

        private void BackgroundWorker()
        {
            // Stays -1 in the trace when Run throws.
            int result = -1;

            Trace(Verbose, "M4645-24: FSP worker starting ...");

            try
            {
                // Reading Service below may throw if the provider cannot be created; that failure
                // is logged by the catch just like a Run failure.
                QueueEvent(new ServiceStartingEvent());

                // NOTE: this will block until Service.Stop() is called asynchronically

                result = Service.Run();
            }
            catch (Exception failure)
            {
                Warning(true, "W4645-27: FSP worker failed: " + failure.Message, failure);
            }

            // Queued after both a normal return and a caught failure, so the state machine always
            // learns that the worker has ended.
            QueueEvent(new ServiceTerminatedEvent());

            Trace(Verbose, "M4645-24: FSP worker terminated (" + result + ").");
        }

        /// <summary>
        /// synthesize implementation type name, load assembly, return handle
        /// </summary>
        private static Type GetProviderRuntimeType()
        {
            Type type;

            // Lookup order is the partial type resolver, then the executing assembly, then this
            // library loaded by name; the first hit wins.
            string library = "dorleria.winfsp";

            string name = "DORLERIA.Drivers.WinFSP.DORLERIAWinFSPService";

            try
            {
                if (!PartialTypeResolver.TryResolve(name, null, out type))
                {
                    // load from main program (may be UAC elevated) 

                    Type x = Assembly.GetExecutingAssembly()
                        .GetType(name);

                    if (x != null)
                    {
                        return (type = x);
                    }

                    Type y = Assembly.Load(library)
                        .GetType(name);

                    if (y != null)
                    {
                        return (type = y);
                    }

                    // This, like any loader exception, is rewrapped below as NotSupportedException
                    // with the original as inner exception.
                    throw new ApplicationException("E5132-10: DORLERIA driver FSP type [" + name + "] not found.");
                }
            }
            catch (Exception exception)
            {
                throw new NotSupportedException("E4645-28: DORLERIA driver for FSP " + name.SQLIDQuote() + " unavailable [" + exception.GetType().Name + "].", exception);
            }

            // Reached only when the resolver succeeded and filled in type.
            return (type);
        }

        /// <summary>
        /// Marker states without data; the life-cycle position is identified purely by type checks
        /// on State.
        /// </summary>
        private class Starting : StateBase
        {
        }

        private class Running : StateBase
        {
        }

        private class Stopping : StateBase
        {
        }

        private class Stopped : StateBase
        {
        }

        /// <summary>
        /// Waitable events give Start, Stop and Dispose a task to return; the service events below
        /// carry no result and are only queued.
        /// </summary>
        private class StartEvent : WaitableEventTaskBase<int>
        {
        }

        private class StopEvent : WaitableEventTaskBase<int>
        {
        }

        private class DisposeEvent : WaitableEventTaskBase<int>
        {
        }

        private class ServiceStartingEvent : EventBase
        {
        }

        private class ServiceStartedEvent : EventBase
        {
        }

        private class ServiceTerminatedEvent : EventBase
        {
        }
    }
}
