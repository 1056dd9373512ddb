/*
 * Maps a workspace onto a drive through a mapping provider, run as an event-queued state machine
 * from Initial through Mapping, Mapped, Unmapping and NotMapped, with Failed for errors and Final
 * after disposal. Start and Stop queue waitable events whose tasks are parked in waiter queues and
 * completed by the entry actions in OnEnterState. Entering Mapping runs MapWork, which looks up
 * the workspace, connects through the provider and reports back with ReadyEvent or ErrorEvent.
 * Entering Unmapping disconnects using the provider and handle kept from ReadyEvent, then reports
 * CloseEvent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

using DORLERIA;
using DORLERIA.Diagnostics;
using DORLERIA.Shell.Data;

namespace DORLERIA.Shell.Mapping
{
    internal class DriveMapping : StatefulObject, IAONDriveMapping
    {
        public DORLERIA.Shell.Data.DriveMappingParameters Parameters { get; }

        private IDriveMappingProvider Provider { get; set; }

        public DriveMapping(DORLERIA.Shell.Data.DriveMappingParameters p)
        {
            Parameters = p;

            AddHandler<StartEvent>(ProcessStart);
            AddHandler<StopEvent>(ProcessStop);
            AddHandler<ErrorEvent>(ProcessError);

            AddHandler<ReadyEvent>(ProcessReady);
            AddHandler<WorkspaceClosedEvent>(ProcessWorkspaceClosed);
            AddHandler<CloseEvent>(ProcessClose);
        }

        protected override bool ShowEvents => true;

        /// <summary>
        /// Sets the flag first so that ProcessStop and ProcessClose route to Final, then blocks
        /// until the stop task completes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _wasdisposed = true;
            QueueEvent(new StopEvent()).Wait();
            return;
        }

        /// <summary>
        /// Completes when Mapped is entered or at once if already Mapped; otherwise it ends with
        /// the error of Failed, an OperationCanceledException if Unmapping comes first, or E5263-07
        /// when Start is not allowed.
        /// </summary>
        public Task Start()
        {
            WaitableEventTask<int> task = QueueEvent(new StartEvent());
            return task.Task;
        }

        public Task Stop()
        {
            WaitableEventTask<int> task = QueueEvent(new StopEvent());
            return task.Task;
        }

        /// <summary>
        /// Parked tasks, completed in bulk by OnEnterState with success or with the error matching
        /// the state entered.
        /// </summary>
        private readonly WaitableEventQueue<StartEvent> _startwaiters = new WaitableEventQueue<StartEvent>();
        private readonly WaitableEventQueue<StopEvent> _stopwaiters = new WaitableEventQueue<StopEvent>();

        private bool _wasdisposed;

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            // NOTE: this is a state entry action

            if (snew is Mapping)
            {
                // MapWork is async void, so it returns at its first await and the outcome arrives
                // later as a queued event.
                MapWork();
                return;
            }

            if (State is Mapped)
            {
                _startwaiters.Complete();
                return;
            }

            if (State is Unmapping unmapping)
            {
                // Start callers still waiting here asked for a mapping that is now being torn
                // down, so they are cancelled.
                _startwaiters.Complete(new OperationCanceledException());
                UnMapWork(unmapping.Trigger);
                return;
            }

            if (State is NotMapped)
            {
                _stopwaiters.Complete();
                return;
            }

            if (State is Failed fail)
            {
                // Both kinds of waiter fail with the same exception; a Connect failure, for
                // example, reaches every pending Start and Stop task.
                _startwaiters.Complete(fail.Error);
                _stopwaiters.Complete(fail.Error);
                return;
            }

            if (State is Final)
            {
                // device final state

                ObjectDisposedException error = new ObjectDisposedException("DriveMapping");

                _startwaiters.Complete(error);
                // Stop callers finish successfully because disposal is what they were waiting for;
                // only Start callers see the disposed error.
                _stopwaiters.Complete();

                base.Dispose(true); // release all base resources (threads, file-handles, etc)

                return;
            }
        }

        /// <summary>
        /// From Initial the state switches to Mapping and the method falls through to enqueue the
        /// caller. Mapped completes the task at once, while Unmapping, NotMapped, Failed and Final
        /// throw E5263-07 into the task, so a mapping cannot be started again once it has been
        /// unmapped.
        /// </summary>
        private void ProcessStart(StartEvent e)
        {
            bool queued = false;
            Exception error = null;

            try
            {
                if (State is Initial)
                {
                    this.SetState(new Mapping());
                }

                if (State is Mapping)
                {
                    queued = _startwaiters.Enqueue(e);
                    return;
                }

                if (State is Mapped)
                {
                    return;
                }

                throw new InvalidOperationException("E5263-07: can not start mapper in state [" + State + "].");
            }
            catch (Exception failure)
            {
                error = failure;
            }
            finally
            {
                if (!queued)
                {
                    e.Complete(error);
                }
            }

            return;
        }

        private void ProcessStop(StopEvent e)
        {
            bool queued = false;
            Exception error = null;

            try
            {
                // Nothing was mapped: a plain Stop succeeds at once, while a Stop coming from
                // Dispose moves straight to Final.
                if (State is Initial)
                {
                    if (_wasdisposed)
                    {
                        this.SetState(new Final());
                    }

                    return;
                }

                if (State is Mapping mapping)
                {
                    // request cancellation. may take a very long time

                    mapping.CancellationSource.Cancel();

                    // The caller waits until ProcessReady sees the cancellation and unmapping
                    // finishes, or until an error fails the mapping.
                    queued = _stopwaiters.Enqueue(e);
                    return;
                }

                if (State is Mapped mapped)
                {
                    // The provider and handle from the original ReadyEvent are carried into
                    // Unmapping so UnMapWork disconnects the same connection.
                    this.SetState(new Unmapping(mapped.Trigger));

                    queued = _stopwaiters.Enqueue(e);
                    return;
                }

                if (State is Unmapping)
                {
                    queued = _stopwaiters.Enqueue(e);
                    return;
                }

                // Already stopped or failed: without disposal NotMapped succeeds at once and
                // Failed falls through to E5263-08 below; with disposal both end in Final.
                if ((State is NotMapped) || ((State is Failed) && _wasdisposed))
                {
                    if (_wasdisposed)
                    {
                        this.SetState(new Final());
                    }

                    return;
                }

                throw new InvalidOperationException("E5263-08: can not stop mapper in state [" + State + "].");
            }
            catch (Exception failure)
            {
                error = failure;
            }
            finally
            {
                if (!queued)
                {
                    e.Complete(error);
                }
            }

            return;
        }

        private void ProcessReady(ReadyEvent e)
        {
            if (State is Mapping mapping)
            {
                // A Stop arrived while connecting, so the new connection is torn down at once
                // instead of being reported as Mapped.
                if (mapping.Cancellation.IsCancellationRequested)
                {
                    this.SetState(new Unmapping(e));
                }
                else
                {
                    this.SetState(new Mapped(e));
                }
                return;
            }

            ReportUnhandledEvent(e);
            return;
        }

        private void ProcessWorkspaceClosed(WorkspaceClosedEvent e)
        {
            // A closed workspace unmaps the drive as a Stop would, but with no caller waiting;
            // after CloseEvent the state is NotMapped, or Final if disposed.
            if (State is Mapped mapped)
            {
                this.SetState(new Unmapping(mapped.Trigger));
            }
            else
            {
                ReportUnhandledEvent(e);
            }

            return;
        }

        private void ProcessClose(CloseEvent e)
        {
            // Only the end of unmapping is expected here; disposal decides whether the object ends
            // in Final or in NotMapped.
            if (State is Unmapping)
            {
                if (_wasdisposed)
                {
                    this.SetState(new Final());
                }
                else
                {
                    this.SetState(new NotMapped());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }

            return;
        }

        private void ProcessError(ErrorEvent e)
        {
            // Errors are absorbed once the object has failed or reached Final; in every other
            // state, Mapped and Unmapping included, the object becomes Failed.
            if ((State is Failed) || (State is Final))
            {
                ReportUnhandledEvent(e);
            }
            else
            {
                this.SetState(new Failed(e.Error));
            }
            return;
        }

        private async void MapWork()
        {
            try
            {
                // A missing workspace becomes an ErrorEvent through the catch below, so Start
                // fails with E5263-11.
                if (!DORLERIAWorkspaceManager.TryLookup(Parameters.WorkspaceKey, out IWorkspace workspace))
                {
                    throw new ApplicationException("E5263-11: workspace " + Parameters.WorkspaceKey.Quote() + " not found.");
                }

                // Subscribed before connecting, so a close during Connect still reaches the state
                // machine, where ProcessWorkspaceClosed reports it unless the state is Mapped.
                workspace.WorkspaceClosed += (sender, args) => QueueEvent(new WorkspaceClosedEvent());

                IDriveMappingProvider provider = DORLERIADriveMapper.GetProviderForWorkspace(workspace, Parameters.Provider);

                // The returned handle is opaque here and is only passed back to the same
                // provider's Disconnect.
                object handle = await provider.Connect(workspace, Parameters); // map to device

                // Results are queued rather than applied directly, because this continuation may
                // run outside the object's event handling.
                QueueEvent(new ReadyEvent(provider, handle));
                return;
            }
            catch (Exception failure)
            {
                QueueEvent(new ErrorEvent(failure));
            }
        }

        private void UnMapWork(ReadyEvent trigger)
        {
            try
            {
                // Runs synchronously inside the Unmapping entry action; a throwing Disconnect
                // sends the object to Failed instead of NotMapped.
                trigger.Provider.Disconnect(trigger.Handle); // un-map from device
                this.QueueEvent(new CloseEvent());
                return;
            }
            catch (Exception failure)
            {
                QueueEvent(new ErrorEvent(failure));
            }
        }

        /// <summary>
        /// The token source lives in the state, so each entry into Mapping carries its own
        /// cancellation request.
        /// </summary>
        private class Mapping : StateBase
        {
            public System.Threading.CancellationToken Cancellation
            {
                get
                {
                    return CancellationSource.Token;
                }
            }

            public CancellationTokenSource CancellationSource { get; } = new CancellationTokenSource();
        }

        /// <summary>
        /// Mapped and Unmapping both hold the ReadyEvent, which is the only record of the provider
        /// and handle needed to disconnect.
        /// </summary>
        private class Mapped : StateBase
        {
            public ReadyEvent Trigger { get; }

            public Mapped(ReadyEvent trigger)
            {
                Trigger = trigger;
            }
        }

        private class Unmapping : StateBase
        {
            public ReadyEvent Trigger { get; }

            public Unmapping(ReadyEvent trigger)
            {
                Trigger = trigger;
            }
        }

        private class NotMapped : StateBase
        {
        }

        private class Failed : StateBase
        {
            public Exception Error { get; }

            public Failed(Exception error)
            {
                Error = error;
            }

        }

        private class StartEvent : WaitableEventTaskBase<int>
        {
        }

        private class StopEvent : WaitableEventTaskBase<int>
        {
        }

        /// <summary>
        /// Carries the connected provider and handle from MapWork back to the state machine.
        /// </summary>
        private class ReadyEvent : EventBase
        {
            public object Handle { get; }

            public IDriveMappingProvider Provider { get; }

            public ReadyEvent(IDriveMappingProvider provider, object handle)
            {
                Provider = provider;

                Handle = handle;
            }
        }

        private class CloseEvent : EventBase
        {
        }

        private class WorkspaceClosedEvent : EventBase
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
    }
}
