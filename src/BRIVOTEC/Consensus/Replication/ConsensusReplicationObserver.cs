/*
 * Runs one replication exchange as a state machine: Initial, then Working, then Completed or
 * Failed. Start queues a StartEvent whose task is the caller's result. The first start moves the
 * observer to Working, which opens a performance event and calls the subclass's OnEnterWorking.
 * Responses and service-status messages arrive as queued events and are handled only while
 * Working. Completed or Failed then finishes every waiting start task, with the shared Result or
 * with the error. MasterPullObserver is one subclass; it takes its correspondent from the first
 * member of the previous master list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Common.Stateful;
using Common.Statistics;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Consensus.Network;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using DRATAVEL.Data;
using Serialization.S4450;

namespace BRIVOTEC.Consensus.Replication
{
    internal abstract class ConsensusReplicationObserver : StatefulObject, IReplicationObserver
    {
        /// <summary>
        /// Holds each start event accepted while Working, so several callers of Start can wait on
        /// the same exchange and are released together.
        /// </summary>
        private readonly WaitableEventQueue<StartEvent> _triggers;
        /// <summary>
        /// Times the Working phase; it is created on entering Working and disposed on entering
        /// Completed or Failed.
        /// </summary>
        PerformanceEvent _perfe;
        protected abstract String KindName { get; }
        protected abstract void OnEnterWorking();
        protected abstract void OnReceiveResponse(RelayMessage response);

        protected TaskCompletionSource<ConsensusReplicationResult> CompletionSource { get; }
        protected IReplicationContext Context { get; }
        protected int LastRID { get; set; }
        /// <summary>
        /// One instance is created per observer and handed to every waiting start event when the
        /// exchange completes.
        /// </summary>
        protected ConsensusReplicationResult Result { get; }

        public ConsensusReplicationObserver(IReplicationContext context)
        {
            Context = context;
            CompletionSource = new TaskCompletionSource<ConsensusReplicationResult>();
            _triggers = new WaitableEventQueue<StartEvent>();
            Result = new ConsensusReplicationResult();

            // Nothing in this class queues CompleteEvent or ErrorEvent; they are protected types
            // that derived classes can queue.
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<ResponseEvent>(ProcessResponse);
            AddHandler<ServiceStatusEvent>(ProcessServiceStatus);
            AddHandler<CompleteEvent>(ProcessComplete);
            AddHandler<ErrorEvent>(ProcessError);
        }

        protected override bool ShowEvents => false;
        protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(ConsensusReplicationStateTraceFlag));
        protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(ConsensusReplicationObserver));

        protected void Check(Boolean condition, String message = null)
        {
            if(!condition)
            {
                throw new ApplicationException(message ?? "E4757-10: CUBE replication CHECK assertion failed.");
            }
        }

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            switch(snew)
            {
                case Working w:
                {
                    // The name is built from KindName, so for MasterPullObserver it is
                    // "CUBE.Unity.Replication.MasterPull".
                    _perfe = new PerformanceEvent("CUBE.Unity.Replication." + KindName);
                    OnEnterWorking();
                    break;
                }
                case Completed f:
                {
                    _perfe?.Dispose();
                    // Waiting start tasks are completed on DeferredCompletionWorker, not inline,
                    // and each queued event gets the shared Result.
                    DeferredCompletionWorker.Instance.QueueWork(() =>
                        _triggers.Complete(null, e => e.Result = Result));
                    break;
                }
                case Failed f:
                {
                    if(_perfe != null)
                    {
                        // For a failed MasterPull with an InvalidOperationException, this adds the
                        // keys "...MasterPull.Error" and
                        // "...MasterPull.InvalidOperationException".
                        _perfe.AddEventKey("CUBE.Unity.Replication." + KindName + ".Error");
                        _perfe.AddEventKey("CUBE.Unity.Replication." + KindName + "." + f.Error.GetType().Name);

                        _perfe?.Dispose();
                        _perfe = null;
                    }
                    // Unlike the Completed path, waiting start tasks here are completed inline,
                    // with the failure's exception.
                    _triggers.Complete(f.Error, null);
                    break;
                }
            }
        }

        #region State-partitioned event handlers

        private void ProcessStart(StartEvent e)
        {
            // ok stays false if the observer is not Working, if Enqueue declines, or if anything
            // throws, and the start event is then completed at once.
            var ok = false;
            Exception e2 = null;

            try
            {
                // Only the first start makes this transition, and it runs OnEnterWorking before
                // the event is queued. An exception thrown there is caught below and passed to
                // e.Complete.
                if(State is Initial)
                {
                    SetState(new Working());
                }

                if(State is Working)
                {
                    ok = _triggers.Enqueue(e);
                }
            }
            catch(Exception ee)
            {
                e2 = ee;
            }

            if(!ok)
            {
                e.Complete(e2);
            }
        }

        private void ProcessResponse(ResponseEvent e)
        {
            if(State is Working)
            {
                OnReceiveResponse(e.Response);
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessServiceStatus(ServiceStatusEvent e)
        {
            if(State is Working)
            {
                var ee = new ApplicationException(e.Status.ErrorMessage ?? "E4768-07: unspecified service-status error.");
                SetState(new Failed(ee));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessComplete(CompleteEvent e)
        {
            if(State is Working)
            {
                SetState(new Completed());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            // Errors are accepted in any state except Failed, so an ErrorEvent can also replace
            // Completed or Initial.
            if(!(State is Failed))
            {
                SetState(new Failed(e.Error));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        #endregion
        #region IReplicationObserver Members

        /// <summary>
        /// Queue a start event for processing. If the event cannot be enqueued, answer a faulted task.
        /// </summary>
        /// <returns>Completed task.</returns>
        public Task<ConsensusReplicationResult> Start() => QueueEvent(new StartEvent()).Task;
        #endregion

        /// <summary>
        /// Because this is an iterator, its body, and so the QueueEvent call, runs only when the
        /// caller enumerates the result. It never yields a message.
        /// </summary>
        public virtual IEnumerable<Message> ReceiveResponse(RelayMessage message)
        {
            QueueEvent(new ResponseEvent(message));
            yield break;
        }

        public virtual void ReceiveServiceStatus(ServiceStatusMessage status)
        {
            QueueEvent(new ServiceStatusEvent(status));
        }

        /// <summary>
        /// The request is registered with the replication service, tied to this observer, before it
        /// is sent.
        /// </summary>
        protected void SendRequest(RelayMessage request)
        {
            Context.Replication.RegisterRequest(request, this);
            Context.Send(request);
        }

        #region State-base classes

        private class Working : StateBase { }

        private class Completed : StateBase { }

        private class Failed : StateBase 
        { 
            public Exception Error { get; }

            public Failed(Exception error) => Error = error;
        }

        #endregion
        #region Event base classes

        private class StartEvent : WaitableEventTaskBase<ConsensusReplicationResult> { }

        protected class ResponseEvent : Common.Stateful.StatefulObject.EventBase
        {
            public RelayMessage Response { get; }

            public ResponseEvent(RelayMessage response) => Response = response;
        }

        protected class ServiceStatusEvent : Common.Stateful.StatefulObject.EventBase
        {
            public ServiceStatusMessage Status { get; }

            public ServiceStatusEvent(ServiceStatusMessage status) => Status = status;
        }

        protected class CompleteEvent : Common.Stateful.StatefulObject.EventBase { }

        protected class ErrorEvent : Common.Stateful.StatefulObject.EventBase
        {
            public Exception Error { get; }

            public ErrorEvent(Exception error) => Error = error;
        }

        #endregion
    }

    internal class MasterPullObserver : PullReplicationObserver
    {
        private readonly Lazy<NetworkAddress> _destination;
        protected override NetworkAddress Destination => _destination.Value;
        protected override String KindName => "MasterPull";

        /// <summary>
        /// The destination is resolved on first access and then cached. With this Lazy constructor,
        /// an exception thrown by ValidateDestination is cached too and rethrown on each later
        /// access.
        /// </summary>
        public MasterPullObserver(IReplicationContext context) : base(context) => _destination = 
            new Lazy<NetworkAddress>(ValidateDestination);

        public override String ToString() => "M-PULL(" + Key.To7String() + ")";

        private NetworkAddress ValidateDestination()
        {
            //	We look to our *current* master list's predecessor for the correspondent node.

            NetworkAddress result;
            // This is the master list captured when the context was built, not any list received
            // later.
            var p = Context.MasterList.Previous;

            if(p != null)
            {
                // First() throws InvalidOperationException if the previous list has no members.
                result = p.Members.First();
            }
            else
            {
                throw new InvalidOperationException("E5211-09: no previous master-list.");
            }
            return result;
        }
    }
}
