/*
 * Runs a client's connect sequence as an event-driven state machine. Connect queues a
 * ConnectBeginEvent, and its task finishes when the node reaches Ready or Unavailable. Entering
 * Connecting starts ConnectWork in the background, which waits for the adapter's connections,
 * looks up ServiceName and asks the service for its status. ConnectWork then queues a
 * ConnectCompleteEvent back, so state changes stay on the event queue. Callers arriving while
 * Connecting are parked in _connectwaiters and released together with the outcome, and an
 * Unavailable node retries on the next Connect.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

using BRIVOTEC.Security;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Components
{
    public abstract class AuthenticatedClient : UserNetworkNode, INetworkClientNode
    {
        /// <summary>
        /// Connect requests held while Connecting; they are completed with null on entering Ready,
        /// or with the stored error on entering Unavailable.
        /// </summary>
        private readonly WaitableEventQueue<ConnectBeginEvent> _connectwaiters;

        protected class Connecting : StateBase { }
        protected class Ready : StateBase { }
        protected class Unavailable : StateBase
        {
            public Exception Error { get; }

            public Unavailable(Exception error)
            {
                Error = error;
            }
        }

        protected class ConnectBeginEvent : WaitableEventTaskBase<int>
        {
            public bool Force { get; }

            public ConnectBeginEvent(bool force)
            {
                Force = force;
            }
        }

        protected class ConnectCompleteEvent : EventBase
        {
            public Exception Error { get; }

            public ConnectCompleteEvent(Exception error)
            {
                Error = error;
            }
        }

        public AuthenticatedClient(INetworkAdapter adapter, NetworkAddress address = null) : base(adapter, address)
        {
            // Gives each instance a distinct tag from the shared ID counter.
            this.Tag = ObjectNumberFactory.GetNextID().ToString();
            _connectwaiters = new WaitableEventQueue<ConnectBeginEvent>();
            AddHandler<ConnectBeginEvent>(this.ProcessConnectBegin);
            AddHandler<ConnectCompleteEvent>(this.ProcessConnectComplete);
        }

        virtual protected bool ShowConnect => false;

        /// <summary>
        /// True only in Ready; Connecting and Unavailable both count as not connected.
        /// </summary>
        public bool IsConnected => State is Ready;

        public string ServiceName { get; set; }

        public virtual Task Connect(bool forcelookup = false)
        {
            // The returned task finishes when ProcessConnectBegin completes the event, either at
            // once or when the pending connect ends.
            return QueueEvent(new ConnectBeginEvent(forcelookup)).Task;
        }

        override protected void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (State is Connecting)
            {
                ConnectWork();
            }
            else if (State is Ready)
            {
                _connectwaiters.Complete(null);
            }
            else if (State is Unavailable t)
            {
                _connectwaiters.Complete(t.Error);
            }
        }

        private void ProcessConnectBegin(ConnectBeginEvent e)
        {
            bool waiting = false;
            Exception error = null;

            try
            {
                // Initial and Unavailable both start a new attempt; entering Connecting launches
                // ConnectWork through OnEnterState.
                if (State is Initial)
                {
                    SetState(new Connecting());
                }
                else if (State is Unavailable)
                {
                    SetState(new Connecting());
                }

                if (State is Connecting)
                {
                    // The event stays pending only if the queue accepts it; otherwise it is
                    // completed below with no error.
                    waiting = _connectwaiters.Enqueue(e);
                }
                else if (State is Ready)
                {
                    // A forced connect while Ready reruns the work without leaving Ready, and the
                    // caller's event completes immediately; the resulting ConnectCompleteEvent is
                    // ignored if the node is still Ready.
                    if (e.Force)
                    {
                        ConnectWork();
                    }
                }
                else throw new InvalidOperationException("E5169-05: cannot connect in state [" + State + "].");

            }
            catch (Exception x)
            {
                // Errors, including the state check above, reach the caller through the Connect
                // task instead of escaping the handler.
                error = x;
            }

            if (!waiting)
            {
                e.Complete(error);
            }
        }

        private void ProcessConnectComplete(ConnectCompleteEvent e)
        {
            if (State is Connecting)
            {
                Exception error = e.Error;

                if (error != null)
                {
                    Warning(true, "W5170-12: connect failed: " + error.Message, error);
                    SetState(new Unavailable(error));
                }
                else
                {
                    // The ready step is virtual; waiters are released only on entering Ready or
                    // Unavailable, so an override must still reach one of those states.
                    OnConnectionReady();
                }
            }
            else if (State is Ready)
            {
                return;
            }
            else ReportUnhandledEvent(e);
        }

        virtual protected void OnConnectionReady()
        {
            SetState(new Ready());
        }

        /// <summary>
        /// An exception from any of the three steps is caught and carried back in
        /// ConnectCompleteEvent, so a failure reaches the state machine as an event rather than
        /// being lost in this async void method.
        /// </summary>
        private async void ConnectWork()
        {
            Exception error = null;

            try
            {
                Trace(ShowConnect, "M5170-14: wait for network connections ...");
                await Adapter.WaitForConnections(10);
                Trace(ShowConnect, "M5170-14: service lookup ...");
                await ServiceLookupWork();
                Trace(ShowConnect, "M5199-01: service status ...");
                await ServiceStatusWork();
            }
            catch (Exception x)
            {
                error = x;
            }

            QueueEvent(new ConnectCompleteEvent(error));
        }

        private async Task ServiceLookupWork()
        {
            // ServiceName must be set before connecting; a null name fails the attempt and moves
            // the node to Unavailable.
            if (ServiceName == null)
            {
                throw new ArgumentException("E5061-13: service name was not specified.");
            }
            Trace(Verbose, "M5161-06: acquiring service " + ServiceName.Quote() + " ...");
            await ServiceLookupAsync(ServiceName);
        }

        private async Task ServiceStatusWork()
        {
            ServiceStatusMessage ssmq = new ServiceStatusMessage();
            ssmq.Sender = Address;
            ssmq.Recipient = ServiceAddress;
            Message response = await TransactMessage(ssmq);

            // The reply must be a ServiceStatusMessage with status code 0; anything else fails the
            // connect with ApplicationException.
            if (!(response is ServiceStatusMessage ssmr)) throw new ApplicationException("E5199-02: expected service-status, got [" + response + "].");
            if (ssmr.StatusCode != 0) throw new ApplicationException("E5199-03: service status unsuccessful (" + ssmr.StatusCode + ").");
        }

    }
}
