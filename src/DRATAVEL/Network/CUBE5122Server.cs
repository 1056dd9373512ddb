/*
 * Brings up the CUBE repository's network side as an event-driven state machine. Public calls only
 * queue events. Handlers registered in the constructor change state, and OnEnterState starts the
 * matching work. StartWork runs asynchronously outside the handlers and reports back through
 * AdapterReadyEvent or ErrorEvent, and DisposeWork reports back through DisposedEvent. Three
 * waiter queues hold start, connect and dispose events until a state transition completes them.
 * Relay endpoints must be added before the server reaches Running.
 */
using BRIVOTEC.Components;
using BRIVOTEC.Components.Data;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Security;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common;
using Common.Stateful;

namespace DRATAVEL.Network
{
    public class CUBE5122Server : StatefulObject, ICubeRepositoryServer
    {
        public CUBE5122Server(IWebDispatcher dispatcher)
        {
            this.Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // Adapter, node and location are created on first read. Dispose relies on this to skip
            // tearing down parts that were never built.
            this._adapter   = new Lazy<INetworkAdapter>(this.ValidateAdapter);
            this._node = new Lazy<CUBE5122ServiceNode>(this.ValidateNode);
            this._location = new Lazy<string>(this.ValidateLocation);

            this._startupwaiters  = new WaitableEventQueue<WaitableEvent>();
            this._pendingconnects = new WaitableEventQueue<ConnectRelayEvent>();
            this._disposewaiters  = new WaitableEventQueue<DisposeEvent>();

            this.AddHandler<StartEvent>(this.ProcessStart);
            this.AddHandler<ConnectRelayEvent>(this.ProcessConnectRelay);

            this.AddHandler<AdapterReadyEvent>(this.ProcessAdapterReady);
            this.AddHandler<DisposeEvent>(this.ProcessDispose);
            this.AddHandler<DisposedEvent>(this.ProcessDisposed);
            this.AddHandler<ErrorEvent>(this.ProcessError);

            // The server registers with its dispatcher while still in the Initial state, before
            // Start is called.
            this.Dispatcher.RegisterServer(this);
        }

        public IWebDispatcher Dispatcher { get; }

        public INetworkAdapter Adapter => this._adapter.Value;

        /// <summary>
        /// True only in Running, and false while Starting, Failed, Disposing or Final.
        /// </summary>
        public bool IsRunning => this.State is Running;

        public System.Net.IPEndPoint LocalEndpoint { get; set; }

        public string Location => this._location.Value;

        private CUBE5122ServiceNode Node => this._node.Value;

        public string ServiceName => this.Dispatcher.RepositoryName;

        #region StatefulObject

        /// <summary>
        /// Events are shown if the base class enables them or the relay-events trace flag is on.
        /// </summary>
        protected override bool ShowEvents => base.ShowEvents || Common.ClassTrace.IsTraceEnabled(typeof(CUBERepositoryRelayEventsTraceFlag));

        protected bool ShowVerbose => Common.ClassTrace.IsTraceEnabled(typeof(CUBE5122VerboseTraceFlag));

        #region Implementation

        private readonly Lazy<INetworkAdapter> _adapter;
        private readonly Lazy<CUBE5122ServiceNode> _node;
        private readonly Lazy<string> _location;

        private readonly WaitableEventQueue<WaitableEvent> _startupwaiters;
        private readonly WaitableEventQueue<ConnectRelayEvent> _pendingconnects;
        private readonly WaitableEventQueue<DisposeEvent> _disposewaiters;

        private INetworkAdapter ValidateAdapter()
        {
            var adapter = new InternetNetworkAdapter();
            adapter.Tag = this.Dispatcher.RepositoryName;
            this.Trace(this.ShowVerbose, $"R5168-14: using CUBE.NET adapter {adapter.LocalAddress}:",
                Common.ObjectDebugFormatter.ToDebugString(adapter.LocalAddress));

            return adapter;
        }

        /// <summary>
        /// The node's address comes from "crrp:" plus the repository name. Building the node also
        /// creates the adapter. Initialize runs before the node is returned, so the first Node read
        /// gives a ready node.
        /// </summary>
        private CUBE5122ServiceNode ValidateNode()
        {
            var srvname = "crrp:" + this.Dispatcher.RepositoryName;
            var localaddr = NetworkAddressManager.ComputeAddress(srvname, null);

            var node = new CUBE5122ServiceNode(this, this.Adapter, localaddr);

            this.Trace(this.ShowVerbose, $"R5168-14: using service node {localaddr} at adapter {this.Adapter.LocalAddress}:",
                Common.ObjectDebugFormatter.ToDebugString(localaddr));

            node.Initialize();

            return node;
        }

        /// <summary>
        /// Joins the remote endpoints of the adapter's current connections, then the local endpoint
        /// if one is set. For example, connections A and B plus local endpoint L on service "main"
        /// give "crrp:main?r=A,B,L". The value is computed once and is not refreshed later.
        /// </summary>
        private string ValidateLocation()
        {
            var eplist = this.Adapter.Connections.Select(c => (object)c.RemoteEP);

            if (this.LocalEndpoint != null) eplist = eplist.Append(this.LocalEndpoint);

            return "crrp:" + this.ServiceName + "?r=" + eplist.ToSeparatorList(",");
        }

        /// <summary>
        /// Queues a DisposeEvent and blocks until it completes, which happens when Final is
        /// entered. The Final state calls Dispose again, and the early return on Final ends that
        /// second call at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.State is Final) return;

            this.QueueEvent(new DisposeEvent()).Wait();
            base.Dispose(disposing);
        }

        #endregion

        #region Operation

        /// <summary>
        /// Each argument becomes its own connect event. These events are accepted only before
        /// Running (see ProcessConnectRelay).
        /// </summary>
        public void AddRelayEndpoints(IEnumerable<object> arguments)
        {
            foreach (var argument in arguments)
            {
                this.QueueEvent(new ConnectRelayEvent(argument));
            }
        }

        /// <summary>
        /// Start the CUBE.Repository service and any queued connects.
        /// </summary>
        /// <returns>Task once started</returns>
        public Task Start() => this.QueueEvent(new StartEvent()).Task;

        /// <summary>
        /// Each state's entry hook starts its work. Entering Starting hands the pending connects to
        /// StartWork. Entering Running requeues the start waiters, and entering Failed completes
        /// them with the error. Entering Disposing tears down, and entering Final releases every
        /// remaining waiter.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is Starting)
            {
                this.StartWork(this._pendingconnects.Detach());
            }
            else if (snew is Running)
            {
                // The requeued start events reach ProcessStart while in Running. They are not
                // queued there, so each completes without an error.
                this._startupwaiters.Requeue(e => this.QueueEvent(e));
            }
            else if (snew is Failed fail)
            {
                this._startupwaiters.Complete(fail.Error);
            }
            else if (snew is Disposing)
            {
                this.DisposeWork();
            }
            else if (snew is Final)
            {
                // Start and connect callers still waiting at Final get ObjectDisposedException,
                // while dispose callers complete normally.
                this._startupwaiters.Complete(new ObjectDisposedException(nameof(CUBE5122Server)));
                this._pendingconnects.Complete(new ObjectDisposedException(nameof(CUBE5122Server)));
                this._disposewaiters.Complete();
                this.Dispose();
            }
        }

        #endregion

        #endregion

        #region StatefulObject steps

        private class Starting : StateBase { }

        private class Running : StateBase { }

        private class Disposing : StateBase { }

        private class Failed : StateBase
        {
            public Failed(Exception error) => this.Error = error;
            public Exception Error { get; }
        }

        private class StartEvent : WaitableEventTaskBase<int>
        {
            public StartEvent() { }
        }

        private class AdapterReadyEvent : EventBase { }

        private class ConnectRelayEvent : WaitableEventTaskBase<int>
        {
            public ConnectRelayEvent(object argument) => this.Argument = argument;

            public object Argument { get; }
        }

        private class ErrorEvent : EventBase
        {
            public ErrorEvent(Exception error) => this.Error = error;

            public Exception Error { get; }
        }

        private class DisposeEvent : WaitableEventTaskBase<int> { }

        private class DisposedEvent : EventBase { }

        #endregion

        #region Step methods

        /// <summary>
        /// From Initial, the event waits and the state moves to Starting. In Starting, it only
        /// waits. In Running, it completes at once. In any other state, it completes with an
        /// InvalidOperationException.
        /// </summary>
        private void ProcessStart(StartEvent e)
        {
            bool queued = false;
            Exception error = null;

            try
            {
                if (this.State is Initial)
                {
                    queued = this._startupwaiters.Enqueue(e);
                    this.SetState(new Starting());
                }
                else if (this.State is Starting)
                {
                    queued = this._startupwaiters.Enqueue(e);
                }
                else if (this.State is Running)
                {
                    // -- already running
                }
                else throw new InvalidOperationException($"E5123-01: can not start in state [{ this.State }].");
            }
            catch (Exception ex) { error = ex; }

            // An event that was not stored in the waiter queue is completed here, with error left
            // null on success.
            if (!queued) e.Complete(error);
        }

        private void ProcessConnectRelay(ConnectRelayEvent e)
        {
            bool queued = false;
            Exception error = null;

            try
            {
                // Connects are only collected before Running. StartWork later binds them and
                // completes each one.
                if (this.State is Initial || this.State is Starting)
                {
                    queued = this._pendingconnects.Enqueue(e);
                }
                else if (this.State is Running)
                {
                    throw new NotSupportedException("connecting an endpoint while running is not supported.");
                }
                else throw new InvalidOperationException($"E5123-04: can not connect in state [{ this.State }].");
            }
            catch (Exception ex) { error = ex; }

            // A queued connect event completes once its bind has been attempted.
            if (!queued) e.Complete(error);
        }

        private void ProcessAdapterReady(AdapterReadyEvent e)
        {
            if (this.State is Starting) this.SetState(new Running());
            else ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Any state other than Final moves to Disposing, and the caller waits until Final. When
        /// already Final, the event completes immediately.
        /// </summary>
        private void ProcessDispose(DisposeEvent e)
        {
            var queued = false;

            if (!(this.State is Final))
            {
                queued = this._disposewaiters.Enqueue(e);
                this.SetState(new Disposing());
            }

            if (!queued) e.Complete();
        }

        private void ProcessDisposed(DisposedEvent e)
        {
            if (this.State is Disposing)
            {
                this.SetState(new Final());
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessError(ErrorEvent e)
        {
            // Only the first error moves the server to Failed. Later errors while Failed are
            // reported as unhandled.
            if (!(this.State is Failed))
            {
                this.SetState(new Failed(e.Error));
                this.Warning(true, $"E5123-02: server entered failed state [{ e.Error.GetType().Name }].", e.Error);
            }
            else ReportUnhandledEvent(e);
        }

        #endregion

        #region Worker methods

        /// <summary>
        /// Runs the start sequence in order: start the adapter, bind the local endpoint, connect
        /// each queued relay, wait for connections, and publish the service. A bind failure on one
        /// relay completes only that relay's event with its error, and the sequence carries on. Any
        /// other exception fails the remaining connects and raises ErrorEvent.
        /// </summary>
        private async void StartWork(WaitableEventQueue<ConnectRelayEvent> connects)
        {
            var connectioncount = 0;

            try
            {
                this.Adapter.Start();

                // bind local endpoint 
                if (this.LocalEndpoint != null)
                {
                    this.Adapter.Bind(this.LocalEndpoint);
                }

                // bind additional endpoints
                while (connects.Count > 0)
                {
                    var econnect = connects.Dequeue();

                    try { this.Adapter.Bind(econnect.Argument, BindAction.Connect); econnect.Complete(); }
                    catch (Exception ex) when (ex != null)
                    {
                        this.Warning(true, $"W5123-05: adapter bind { econnect.Argument } error:", ex);
                        econnect.Complete(ex);
                    }

                    // The count includes failed binds. For example, two relays with one failing
                    // give 2, so the wait still happens.
                    connectioncount++;
                }

                if (connectioncount > 0)
                {
                    this.Trace(this.ShowVerbose, "M5123-05: waiting for connections ...");
                    await this.Adapter.WaitForConnections(10.0);
                }

                this.Trace(this.ShowVerbose, $"M5123-05: publish service {this.ServiceName.Quote()} ...");

                await this.Node.ServicePublishAsync(this.ServiceName, false);

                this.QueueEvent(new AdapterReadyEvent());
            }
            catch (Exception ex) when (ex != null)
            {
                connects.Complete(ex);
                this.QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// Only parts already created are disposed, with the node first, since it was built on the
        /// adapter. DisposedEvent then moves the server to Final.
        /// </summary>
        private void DisposeWork()
        {
            if (this._node.IsValueCreated) this.Node.Dispose();
            if (this._adapter.IsValueCreated) this.Adapter.Dispose();

            this.QueueEvent(new DisposedEvent());
        }

        #endregion
    }
}
