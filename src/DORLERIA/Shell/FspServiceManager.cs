/*
 * Runs a file system provider on its own background thread, coordinated by a state machine that
 * processes queued events through handlers. Start moves the manager from Initial to Starting,
 * which launches the worker thread and holds each start request as a waiter. When the worker ends,
 * it queues a termination event that fails those waiters and moves the manager to Final. Dispose
 * queues its own event and blocks until the handler has failed any waiters and disposed the base.
 */
using System;
using System.Threading;
using DORLERIA.Interfaces;
using Common;
using Common.Stateful;

namespace DORLERIA.Shell
{
    internal class FspServiceManager : StatefulObject, IDisposable
    {
        private class Starting : StateBase { } private class Running : StateBase { }
        private class StartEvent : WaitableEventTaskBase<int> { }
        private class DisposeEvent : WaitableEventTaskBase<int> { }
        private class ServiceTerminatedEvent : EventBase { }

        private readonly Thread						_thread;
        private readonly Lazy<IFspProvider> _service;
        /// <summary>
        /// Start requests held until the worker's outcome is known; they are completed with an
        /// error on termination or disposal.
        /// </summary>
        private readonly WaitableEventQueue<WaitableEvent>	_startwaiters;

        private IFspProvider Service =>
            _service.Value;

        private ICollectionManager Collections { get; }

        public FspServiceManager(ICollectionManager workspace)
        {
            Collections = workspace;
            // The provider is created on first use of Service, which happens on the worker thread
            // inside BackgroundWorker.
            _service = new Lazy<DORLERIA.Interfaces.IFspProvider>(ValidateFspProvider);
            _startwaiters = new WaitableEventQueue<WaitableEvent>();
            _thread = new Thread(BackgroundWorker) { IsBackground = true };
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<ServiceTerminatedEvent>(ProcessServiceTerminated);
        }

        protected bool Verbose => Common.ClassTrace.IsTraceEnabled(typeof(Diagnostics.AONFSPVerboseTraceFlag));
        protected override bool ShowEvents => Common.ClassTrace.IsTraceEnabled(typeof(Diagnostics.AONFSPEventsTraceFlag));

        private IFspProvider ValidateFspProvider()
        {
            const string PUB_ASSEMBLY = "dorleria.winfsp";
            const string type = "DORLERIA.WinFSP.AONFSService";

            System.Type ltype;
            try
            {
                // Tries the partial type resolver, then the executing assembly, then the assembly
                // loaded by name, and throws only when all three find nothing.
                if (Common.PartialTypeResolver.TryResolve(type, null, out ltype)) { }
                else
                {
                    ltype = System.Reflection.Assembly.GetExecutingAssembly().GetType(type);
                    if (ltype != null) { }
                    else
                    {
                        ltype = System.Reflection.Assembly.Load(PUB_ASSEMBLY).GetType(type);
                        if (ltype != null) { }
                        else
                            throw new System.ApplicationException($"E5132-10: DORLERIA driver FSP type [{type}] not found.");
                    }
                }
            }
            catch (System.Exception e)
            {
                // Every resolution failure, including the not-found case above, is rethrown as
                // NotSupportedException naming the caught exception's type.
                throw new System.NotSupportedException($"E4645-28: DORLERIA driver for FSP {type.SQLIDQuote()} unavailable [{e.GetType().Name}].", e);
            }

            var r = (IFspProvider)System.Activator.CreateInstance(ltype);
            r.Collections = Collections;
            // The mount point is fixed at drive X: for every provider created here.
            r.MountPoint = "X:";
            Trace(true, "M4645-26: DORLERIA using FSP provider [" + r + "] drive " + r.MountPoint.Quote() + ".");

            return r;
        }

        /// <summary>
        /// Blocks the caller until ProcessDispose has run and completed the event.
        /// </summary>
        protected override void Dispose(bool disposing) =>
            QueueEvent(new DisposeEvent()).Wait();

        /// <summary>
        /// Does not wait: the event is completed later, either when the request is rejected or
        /// through the start waiter queue.
        /// </summary>
        public void Start() =>
                QueueEvent(new StartEvent());

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            switch (snew)
            {
                case Starting:
                    _thread.Start();
                    break;
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            _startwaiters.Complete(new System.ObjectDisposedException(nameof(FspServiceManager)));
            base.Dispose(true);
            e.Complete();
        }

        private void ProcessStart(StartEvent e)
        {
            var q = false;
            System.Exception error = null;
            try
            {
                // Example: a first Start in Initial enters Starting and starts the thread, a
                // second Start while Starting only joins the waiters, and a Start in Final throws,
                // with the error caught below.
                switch (State)
                {
                    case Initial _:
                        SetState(new Starting());
                        q = _startwaiters.Enqueue(e);
                        break;

                    case Starting _:
                        q = _startwaiters.Enqueue(e);
                        break;

                    default:
                        throw new System.InvalidOperationException("E4645-23: FSP cannot start in state [" + State + "].");
                }
            }
            catch (System.Exception x)
            {
                error = x;
            }

            // When the event was not kept as a waiter, it is completed here, carrying the caught
            // error if there was one.
            if (!q)
            {
                e.Complete(error);
                return;
            }
        }

        /// <summary>
        /// The worker has ended: its start waiters are released with an error and the manager
        /// leaves Starting, so a later start fails instead of waiting for a worker that is gone.
        /// </summary>
        private void ProcessServiceTerminated(ServiceTerminatedEvent e)
        {
            _startwaiters.Complete(new System.InvalidOperationException("E4645-25: FSP service terminated before it was running."));
            SetState(new Final());
        }

        private void BackgroundWorker()
        {
            Trace(Verbose, "M4645-24: FSP worker starting ...");

            try { Service.Run(); }
            catch (System.Exception error)
            {
                Warning(true, "W4645-27: DORLERIA service FSP failed: " + error.Message, error);
            }

            // Queued whether Run returned or threw, so the state machine always learns that the
            // worker ended.
            QueueEvent(new ServiceTerminatedEvent());

            Trace(Verbose, "M4645-24: FSP worker terminated.");
        }
    }
}
