/*
 * Wraps a simulator driver in a small state machine: Start queues a StartEvent, whose handler
 * moves an Initial object to Starting and parks the event in _startwaiters. OnEnterState launches
 * StartWork when Starting is entered. StartWork builds the driver from Configuration or from the
 * Manifest's configuration, starts it, and reports back only by queuing StartedEvent or
 * ErrorEvent. Those handlers move the object to Running or Failed, and entering either state
 * completes the parked start events, with no error or with the failure. Manifest must be set
 * before Start is called, because StartWork reads it in every case.
 */
#pragma warning disable CS1591


using System;
using System.Threading.Tasks;
using Common;
using BRIVOTEC.Contingent;
using CUBE4744.Simulation;
using Common.Stateful;

namespace CUBE4744.Monitoring
{
    internal class ContingentSimulatorWrapper : StatefulObject, IContingentSimulator
    {
        /// <summary>
        /// Start callers waiting while the driver comes up; OnEnterState completes them when
        /// Running or Failed is entered.
        /// </summary>
        WaitableEventQueue<StartEvent> _startwaiters;

        public ContingentSimulatorConfiguration Configuration { get; set; }

        public IContingentManifest Manifest { get; set; }

        public ContingentSimulatorWrapper()
        {
            _startwaiters = new WaitableEventQueue<StartEvent>();

            AddHandler<StartEvent>(ProcessStart);
            AddHandler<StartedEvent>(ProcessStarted);
            AddHandler<ReadyEvent>(ProcessReady);
            AddHandler<ErrorEvent>(ProcessError);

        }



        protected override bool ShowEvents => true;



        /// <summary>
        /// The returned task finishes when the StartEvent is completed: at once if the object is
        /// already Running or starting is refused, otherwise when the driver start succeeds or
        /// fails.
        /// </summary>
        public Task Start() => QueueEvent<StartEvent>(new StartEvent()).Task;

        public Task Stop() => QueueEvent<StopEvent>(new StopEvent()).Task;



        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            // StartWork is not awaited here; its outcome arrives later through queued StartedEvent
            // or ErrorEvent rather than through this call.
            if (snew is Starting)
            {
                StartWork();
            }
            else if (snew is Running)
            {
                _startwaiters.Complete(null);
            }
            else if (snew is Failed failed)
            {
                // Failed carries the exception from ErrorEvent, so start callers receive the
                // driver's own error.
                _startwaiters.Complete(failed.Error);
            }
        }

        private void ProcessStart(StartEvent e)
        {
            bool posted = false;
            Exception error = null;

            try 
            {
                // Only a start from Initial changes state; a second Start arriving while Starting
                // is enqueued as well instead of launching another driver.
                if (State is Initial)
                {
                    SetState(new Starting());
                }
                if (State is Starting)
                {
                    posted =_startwaiters.Enqueue(e);                
                }
                else if (State is Running) { }
                else
                {
                    // Any other state, such as Failed, refuses to start; the exception is caught
                    // below and delivered through the event.
                    throw new InvalidOperationException("E4778-14: can not start in state [" + State + "].");
                }
            }
            catch (Exception ex) { error = ex; }

            // Events not parked in the queue are completed here: with no error when already
            // Running or when Enqueue returned false, with the caught exception otherwise.
            if (!posted)
            {
                e.Complete(error);
            }
        }

        private void ProcessStarted(StartedEvent e)
        {
            if (State is Starting)
            {
                SetState(new Running());
            }
            else ReportUnhandledEvent(e);
        }

        /// <summary>
        /// ReadyEvent has the same effect as StartedEvent; outside Starting, either one is only
        /// reported as unhandled.
        /// </summary>
        private void ProcessReady(ReadyEvent e)
        {
            if (State is Starting)
            {
                SetState(new Running());
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessError(ErrorEvent e)
        {
            // An error arriving after the object is already Failed or Final is reported instead of
            // replacing the first failure.
            if (State is Failed || State is Final)
            {
                ReportUnhandledEvent(e);
            }
            else
            {
                SetState(new Failed(e.Error));
            }
        }

        /// <summary>
        /// Runs outside the event handlers, so it never sets state itself; any exception, including
        /// one from a missing Manifest, becomes a queued ErrorEvent.
        /// </summary>
        private async Task StartWork()
        {
            IContingentSimulatorDriver driver;

            try 
            {
                // An explicitly set Configuration wins; otherwise the manifest's simulator
                // configuration is used and stored back.
                Configuration = Configuration ?? Manifest.SimulatorConfiguration;

                if (Configuration == null)
                {
                    throw new NotSupportedException("E4778-17: simulator not supported.");
                }

                Trace(true, "M4778-19: CUBE contingent simulator configuration:", ObjectDebugFormatter.ToDebugString(Configuration), Configuration.Parameters?.ToDebugString(), ObjectDebugFormatter.ToDebugString(Manifest));

                if (Configuration.RuntimeTypeReference != null)
                {
                    Type simtype;

                    // The type reference is resolved with no type set, and
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // resolved type.
                    if (PartialTypeResolver.TryResolve(Configuration.RuntimeTypeReference, null, out simtype))
                    {
                        object obj = Activator.CreateInstance(simtype);

                        if (obj is IContingentSimulatorDriver somedriver)
                        {
                            driver = somedriver;
                        }
                        else
                        {
                            throw new NotSupportedException("E4778-20: CUBE contingent simulator [" + simtype.Name + "] does not support interface.");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("E4778-19: simulator runtime class [" + Configuration.RuntimeTypeReference + "] was not found.");
                    }
                }
                else if (Configuration.Executable != null)
                {
                    throw new NotImplementedException("TODO: simulator executable");
                }
                else
                {
                    throw new NotSupportedException("E4778-18: simulator configuration incomplete.");
                }

                // The driver receives the manifest's name and endpoints before its parameters are
                // applied and before it is started.
                driver.ContingentName = Manifest.ContingentName;
                foreach(var ep in Manifest.EndPoints)
                {
                    driver.EndPoints.Add(ep);
                }

                driver.SetParameters(Configuration.Parameters);

                Trace(true, LogSeverity.Notice, "M4778-21: CUBE simulator [" + driver + "] starting ...");

                await driver.Start();

                // Success is signalled by an event, so the Starting to Running transition happens
                // in ProcessStarted.
                this.QueueEvent(new StartedEvent());
            }
            catch (Exception error)
            {
                QueueEvent(new ErrorEvent(error));
            }
        }

        class Starting : StatefulObject.StateBase { }

        class Running : StatefulObject.StateBase { }

        class Failed : StatefulObject.StateBase
        {
            public Exception Error { get; }


            public Failed(Exception error) : base()
            {
                Error = error;
            }
        }

        class StartEvent : StatefulObject.WaitableEventTaskBase<int> { }

        class StartedEvent : StatefulObject.EventBase { }

        class ReadyEvent : StatefulObject.EventBase { }

        class StopEvent : WaitableEventTaskBase<int> { }

        class ErrorEvent : StatefulObject.EventBase
        {
            public readonly Exception Error;

            public ErrorEvent(Exception error) : base()
            {
                Error = error;
            }
        }
    }
}
