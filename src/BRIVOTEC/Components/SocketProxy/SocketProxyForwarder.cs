namespace BRIVOTEC.Components.SocketProxy
{
    using BRIVOTEC.Components.SocketProxy.Abstract;
    using BRIVOTEC.Components.SocketProxy.Events;
    using BRIVOTEC.Exceptions;
    using BRIVOTEC.Network;
    using BRIVOTEC.Network.Exceptions;
    using BRIVOTEC.Network.Logical;
    using BRIVOTEC.Network.Logical.Data;
    using BRIVOTEC.Network.Logical.Messages;
    using BRIVOTEC.Network.Physical;
    using BRIVOTEC.Network.Physical.Serialization;
    using Common.Stateful;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// A _service host_ for _socket proxy_ services.
    /// </summary>
    /// <seealso cref="BRIVOTEC.Components.SocketProxy.Abstract.SocketProxyBase" />
    /// <seealso cref="System.IDisposable" />
    public class SocketProxyForwarder : SocketProxyBase, IDisposable
    {
        /// <summary>
        /// Gets the network address of this host.
        /// </summary>
        /// <value>The address.</value>
        public override NetworkAddress Address { get; }
        /// <summary>
        /// Gets the end-points being serviced.
        /// </summary>
        public IEnumerable<ISocketProxyContext> Clients => this._clients.Values.ToList();
        /// <summary>
        /// Gets the listener.
        /// </summary>
        protected TcpListener Listener => this._listener.Value;
        /// <summary>
        /// Gets or sets the local address.
        /// </summary>
        public IPAddress LocalAddress { get; set; }
        /// <summary>
        /// Gets the last service-discovery resolver attempt.
        /// </summary>
        public DateTime LookupLastAttempted { get; private set; }
        /// <summary>
        /// Gets the last successful service-discovery resolver query.
        /// </summary>
        public DateTime LookupLastSuccess { get; private set; }
        /// <summary>
        /// Gets the officially-assigned name of the relay-destination or relay-proxy.
        /// </summary>
        public string RemoteDestination { get; set; }
        /// <summary>
        /// Gets the network port.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Gets the relay destination _network-address_.
        /// </summary>
        public NetworkAddress RelayDestination { get; set; }
        /// <summary>
        /// Default size of the buffer pool allocs.
        /// </summary>
        public const int SocketReadBufferSize = 4096;
        /// <summary>
        /// @lazy Listener.
        /// </summary>
        private readonly Lazy<TcpListener> _listener;
        /// <summary>
        /// Keyvalue-result->request pairs.
        /// </summary>
        private readonly Dictionary<object, ForwarderContext> _clients;
        /// <summary>
        /// Flag set when the service resolver did not respond with any service publications.
        /// </summary>
        private bool _wasserviceunavailable = false;
        /// <summary>
        /// Flag set when the service-proxy entered an failed-state (user reporting).
        /// </summary>
        private bool _wasfailed = false;
        /// <summary>
        /// The session identifier.
        /// </summary>
        private long _sessionid;
        /// <summary>
        /// Initializes a new instance of the <see cref="SocketProxyForwarder"/> class.
        /// </summary>
        /// <param name="adapter">The network adapter.</param>
        /// <param name="servicename">The <see cref="Network.Logical.Messages.ServiceResolverRequestForm"/> service name.</param>
        /// <param name="localendpoint">The local/client-side network endpoint for this service. Default 127.0.0.1.</param>
        /// <param name="remotedestination">The remote/host-side network administrative destination.</param>
        /// <exception cref="BRIVOTEC.Network.Exceptions.MessageProcessingException"></exception>
        public SocketProxyForwarder(INetworkAdapter adapter, string servicename = "socketproxy", IPEndPoint localendpoint = null, string remotedestination = null) : base(adapter, servicename)
        {
            // The listener is built lazily, so Port and LocalAddress set after construction are
            // still used, provided they are set before the first Setup.
            this._listener = new Lazy<TcpListener>(this.ValidateListener);
            this._clients = new Dictionary<object, ForwarderContext>();
            // Every forwarder gets its own freshly allocated address, which is used as the sender
            // of its relay messages.
            this.Address = NetworkAddressManager.AllocateAddress("Z");
            this.RemoteDestination = remotedestination;
            this.AddHandler<StartEvent>(this.ProcessStart);
            this.AddHandler<SetupBeginEvent>(this.ProcessSetup);
            this.AddHandler<AcceptStartEvent>(this.ProcessAcceptStart);
            this.AddHandler<AcceptEndEvent>(this.ProcessAcceptEnd);
            this.AddHandler<SocketErrorEvent>(this.ProcessSocketError);
            this.AddHandler<GeneralErrorEvent>(this.ProcessGeneralError);
            this.AddHandler<CleanupBeginEvent>(this.ProcessCleanupBegin);
            this.AddHandler<ServiceLookupErrorEvent>(this.ProcessServiceLookupError);
            this.AddHandler<ServiceUnavailableErrorEvent>(this.ProcessServiceUnavailableError);
            if (localendpoint == null)
            {
                // When no endpoint is given, the defaults are loopback on port 911.
                this.Port = 911;
                this.LocalAddress = IPAddress.Parse("127.0.0.1");
            }
            else
            {
                this.Port = localendpoint.Port;
                this.LocalAddress = localendpoint.Address;
            }
            this.Adapter.Bind(this);    // Always...
        }
        /// <summary>
        /// Returns instance description
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString() => this.GetType().Name;
        /// <summary>
        /// Validate and/or instantiate the listener.
        /// </summary>
        private TcpListener ValidateListener()
        {
            TcpListener result = new TcpListener(this.LocalAddress, this.Port);
            this.Trace(true, $"M3971-16: listener {result.LocalEndpoint} created.");
            return result;
        }
        /// <summary>
        /// Starts the <see cref="SocketProxyForwarder"/>.
        /// </summary>
        public void Start()
        {
            this.QueueEvent(new StartEvent());
        }
        /// <summary>
        /// Handles the specified _relay message_.
        /// </summary>
        /// <param name="relay">The relay message.</param>
        protected override bool ReceiveRelay(RelayMessage relay)
        {
            bool result;
            // Clients are keyed by session id, so a relay message whose session matches a context
            // is treated as that context's connect reply.
            if (this._clients.TryGetValue(relay.Session, out ForwarderContext context))
                result = context.RelayConnectComplete(relay);
            else
                result = base.ReceiveRelay(relay);
            return result;
        }
        /// <summary>
        /// Handles the specified _transmission status_ passback.
        /// </summary>
        /// <param name="status">The status.</param>
        protected override bool ReceiveTransmissionStatus(TransmissionStatusMessage status)
        {
            bool result;
            // Any transmission status for a known session is treated as the relay closing,
            // whatever the status says.
            if (this._clients.TryGetValue(status.Session, out ForwarderContext context))
            {
                context.RelayClosed();
                result = true;
            }
            else
            {
                this.Warning($"R4111-29: message [{status}] was not associated with a context.");
                result = base.ReceiveTransmissionStatus(status);
            }
            return result;
        }
        /// <summary>
        /// Called when [tick].
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTick(TickEvent e)
        {
            double resmax;
            base.OnTick(e);
            if (this.State is Failed failed)
            {
                if (failed.Error is ServiceLookupException)
                {
                    // A failure caused by a lookup goes back to Setup 5 seconds after the failed
                    // state was entered, so lookup is retried indefinitely; any other failure
                    // stays failed.
                    if (failed.TimeEntered.AddSeconds(5) < DateTime.UtcNow)
                        this.SetState(new Setup());
                }
            }
            else if (this.State is Ready)
            {
                // With no relay destination the lookup repeats every 5 seconds; once a destination
                // is known, the configured refresh interval applies. A routing change forces an
                // immediate lookup either way.
                resmax = this.RelayDestination == null ? 5.0 : this.ResolverRefreshInterval;
                if (e.RoutingChanged || this.LookupLastAttempted.AddSeconds(resmax) < DateTime.UtcNow)
                    this.PublicationLookup();
            }
        }
        /// <summary>
        /// Handles entering state.
        /// </summary>
        /// <param name="snew">The state being entered.</param>
        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);
            if (snew is Setup)
                this.QueueEvent(new SetupBeginEvent());
            else if (snew is Ready)
            {
                // Recovery is reported only after a failure was reported, so the first entry into
                // Ready logs nothing.
                if (this._wasfailed)
                {
                    this.Trace(true, Common.LogSeverity.Information, "M5176-16: socket proxy recovered.");
                    this._wasfailed = false;
                }
                this.QueueEvent(new AcceptStartEvent());
            }
            else if (this.State is Failed failed)
                this.OnEnterFailed(failed);
        }
        /// <summary>
        /// Reports the first entry into the failed state.
        /// </summary>
        /// <param name="failed">The failed state.</param>
        private void OnEnterFailed(Failed failed)
        {
            // Only the first failure is reported until Ready is entered again, so repeated
            // five-second retries do not flood the log.
            if (!this._wasfailed)
            {
                this._wasfailed = true;
                this.Warning(true, $"W5176-16: socket proxy failed [{failed.Error?.GetType()?.Name}]:", failed.Error);
            }
        }
        /// <summary>
        /// Processes the _start_ event.
        /// </summary>
        /// <param name="e">The <see cref="StartEvent"/> instance containing the event data.</param>
        private void ProcessStart(StartEvent e)
        {
            if (this.State is Initial)
                this.SetState(new Setup());
            else
                this.ReportUnhandledEvent(e);
        }
        /// <summary>
        /// Processes the setup event.
        /// </summary>
        /// <param name="e">The <see cref="SetupBeginEvent"/> instance containing the event data.</param>
        private void ProcessSetup(SetupBeginEvent e)
        {
            try
            {
                if (this.State is Setup)
                {
                    // The listener is started before any lookup completes, so clients can queue in
                    // the backlog; accepting begins only in Ready.
                    this.Listener.Start();
                    if (this.RelayDestination != null)
                    {
                        // Skip service-discovery/resolver completely!
                        this.Trace(true, $"M4051-25: using user-defined relay-destination {this.RelayDestination}.");
                        this.QueueEvent(new SetupCompleteEvent());
                    }
                    else
                    {
                        // Default behavior (query service-resolver) ...
                        this.PublicationLookup();
                    }
                }
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }
        /// <summary>
        /// Processes the service lookup error.
        /// </summary>
        /// <param name="e">The <see cref="ServiceLookupErrorEvent"/> instance containing the event data.</param>
        private void ProcessServiceLookupError(ServiceLookupErrorEvent e)
        {
            string message = e.SRE.ErrorMessage ?? $"E4052-06: received status-code {e.SRE.StatusCode} from service-resolver.";
            this.Warning($"W4052-04: service lookup failed [{e.SRE.StatusCode}] in state [{this.State}]:", message);
            if (this.State is Setup)
                this.QueueEvent(new ErrorEvent(new ServiceLookupException(message))); // Service-resolver publication query will **retry** indefinitely upon **FAIL**.
            else if (this.State is Stopping)
                this.QueueEvent(new ErrorEvent(new ServicePublicationException(message))); // Service-resolver publication retraction is _one-shot_ - do not retry.
            else
                Diagnostics.DebugVerifier.Assert(true, "M4051-16: this was unexpected; there's no exit at this point for this state.");
        }
        /// <summary>
        /// Processes the accept event.
        /// </summary>
        /// <param name="e">The <see cref="AcceptStartEvent"/> instance containing the event data.</param>
        private void ProcessAcceptStart(AcceptStartEvent e)
        {
            // **Cannot complete directly from the event.*
            if (this.State is Ready)
                this.Listener.BeginAcceptTcpClient(this.AcceptCompleted, null);
        }
        /// <summary>
        /// Processes the accept event.
        /// </summary>
        /// <param name="e">The <see cref="AcceptEndEvent"/> instance containing the event data.</param>
        private void ProcessAcceptEnd(AcceptEndEvent e)
        {
            if (this.State is Ready)
            {
                // Each accepted client is given the destination as it stands at accept time; a
                // later relookup does not change contexts that already exist.
                ForwarderContext context = new ForwarderContext(this, e.Client, ++this._sessionid, this.RelayDestination, this.RemoteDestination);
                // Session ids increase from 1 and never repeat within this forwarder, so Add
                // cannot collide.
                this._clients.Add(context.Session, context);
                // The next accept is queued only after this one has been handled, so one accept is
                // pending at a time.
                this.QueueEvent(new AcceptStartEvent());
            }
            else
                this.ReportUnhandledEvent(e);
        }
        /// <summary>
        /// Processes the socket error.
        /// </summary>
        /// <param name="e">The <see cref="SocketErrorEvent"/> instance containing the event data.</param>
        private void ProcessSocketError(SocketErrorEvent e)
        {
            e.Context.SocketError(e);
        }
        /// <summary>
        /// Processes the general error.
        /// </summary>
        /// <param name="e">The <see cref="GeneralErrorEvent"/> instance containing the event data.</param>
        private void ProcessGeneralError(GeneralErrorEvent e)
        {
            this.Warning($"W3977-10: socket proxy general error: {e.Error?.Message}", e.Error);
        }
        /// <summary>
        /// Processes the service unavailable error.
        /// </summary>
        /// <param name="e">The <see cref="ServiceUnavailableErrorEvent"/> instance containing the event data.</param>
        private void ProcessServiceUnavailableError(ServiceUnavailableErrorEvent e)
        {
            if (this.State is Setup)
            {
                // The unavailable warning is written once for the forwarder's lifetime; the state
                // change below still happens on every occurrence.
                if (!this._wasserviceunavailable)
                {
                    this._wasserviceunavailable = true;
                    this.Warning($"E4051-11: service unavailable.");
                }
                // A ServiceLookupException puts this failure on the timed retry path in OnTick.
                this.SetState(new Failed(new ServiceLookupException($"E4051-11: service resolver response did not yield any services.")));
            }
        }
        /// <summary>
        /// Processes the cleanup begin event.
        /// </summary>
        /// <param name="e">The <see cref="CleanupBeginEvent"/> instance containing the event data.</param>
        private void ProcessCleanupBegin(CleanupBeginEvent e)
        {
            if (this.State is Stopping)
            {
                // Stop is called only when the listener was created, so cleanup never creates a
                // listener just to stop it.
                if (this._listener.IsValueCreated)
                    this._listener.Value.Stop();
                this.QueueEvent(new CleanupCompleteEvent());
            }
            else
                this.ReportUnhandledEvent(e);
        }
        /// <summary>
        /// Sends a query message to the <see cref="ServiceResolverService"/>.
        /// </summary>
        private void PublicationLookup()
        {
            ServiceResolverElement sre = NetworkMessageFactory.CreateServiceLookup(this.ServiceName, 1);
            // The attempt time is recorded when the request is sent, so the refresh timer in
            // OnTick counts from the send rather than from the reply.
            this.LookupLastAttempted = DateTime.UtcNow;
            NetworkStatusMessage nrr = NetworkMessageFactory.CreateNetworkStatusRequest(this, this.Adapter.LocalAddress).WithContent(sre);
            this.Send(nrr);
        }
        /// <summary>
        /// Handles network-status messages.
        /// </summary>
        /// <param name="nes">The network-status message.</param>
        /// <returns><c>true</c></returns>
        protected override bool ReceiveNetworkStatusResponse(NetworkStatusMessage nes)
        {
            bool result = false;
            ServiceResolverElement sre = nes.Contents.OfType<ServiceResolverElement>().FirstOrDefault();
            if (sre != null)
            {
                // Any status other than Successful becomes a lookup error, whose handling depends on
                // the current state.
                if (!(sre.StatusCode == ServiceResolverStatusCode.Successful))
                    this.QueueEvent(new ServiceLookupErrorEvent(sre));
                else
                {
                    this.LookupLastSuccess = DateTime.UtcNow;
                    if (this.State is Setup)
                    {
                        // During setup, a success that contains no endpoint counts as the service
                        // being unavailable.
                        if (this.LookupAccept(sre))
                            this.QueueEvent(new SetupCompleteEvent());
                        else
                            this.QueueEvent(new ServiceUnavailableErrorEvent());
                        result = true;
                    }
                    else if (this.State is Ready)
                    {
                        // **RELOOKUP**
                        this.LookupAccept(sre);
                        result = true;
                    }
                }
            }
            // The result stays false for a response with no resolver element, or one that arrives
            // in any state other than Setup or Ready.
            return result;
        }
        /// <summary>
        /// Accepts the _network-address_ from the first endpoint of the resolver response.
        /// </summary>
        /// <param name="sre"></param>
        /// <returns>True if the <see cref="ServiceResolverElement"/> contained endpoint replies.</returns>
        private bool LookupAccept(ServiceResolverElement sre)
        {
            bool result;
            // Only the first endpoint is used; any further endpoints are ignored.
            ServiceEndpointDescriptor sed = sre.Endpoints.FirstOrDefault();
            if (sed != null)
            {
                // ** RELOOKUP **

                if (this.RelayDestination != sed.ServiceAddress)
                {
                    this.RelayDestination = sed.ServiceAddress;
                    this.Trace(true, $"M4051-12: using relay-destination {this.RelayDestination}.");
                }
                // The adapter is bound to the endpoint on every successful lookup, even when the
                // address has not changed.
                this.Adapter.Bind(sed);    // Always...
                result = true;
            }
            else
            {
                // The warning is written only when a destination actually changes from present to
                // absent.
                if (this.RelayDestination != null)
                {
                    this.RelayDestination = null;
                    this.Warning($"W4052-06: service resolver lookup did not yield any endpoints.");
                }
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Captures a new socket.
        /// </summary>
        /// <param name="ar">The ar.</param>
        private void AcceptCompleted(IAsyncResult ar)
        {
            try
            {
                TcpClient client = this.Listener.EndAcceptTcpClient(ar);
                this.QueueEvent(new AcceptEndEvent(client));
            }
            catch (ObjectDisposedException)
            {
                // The listener was closed (stopped) while we were awaiting accept (fg thread set state-stopping) - carry on.
            }
            catch (Exception error)
            {
                // Other accept failures are only logged; no further accept is queued, so accepting
                // stops until Ready is entered again.
                this.QueueEvent(new GeneralErrorEvent(error));
            }
        }

        #region Event-handler proxy classes
        /// <summary>
        /// Defines the <see cref="AcceptStartEvent"/> event class.
        /// </summary>
        /// <seealso cref="Common.Stateful.StatefulObject.EventBase" />
        private class AcceptStartEvent : StatefulObject.EventBase { }
        /// <summary>
        /// Defines the <see cref="AcceptEndEvent"/> event class.
        /// </summary>
        /// <seealso cref="Common.Stateful.StatefulObject.EventBase" />
        private class AcceptEndEvent : StatefulObject.EventBase
        {
            public TcpClient Client;
            public AcceptEndEvent(TcpClient client)
            {
                this.Client = client;
            }
        }
        /// <summary>
        /// Defines the <see cref="GeneralErrorEvent"/> event class.
        /// </summary>
        /// <seealso cref="Common.Stateful.StatefulObject.EventBase" />
        private class GeneralErrorEvent : StatefulObject.EventBase
        {
            /// <summary>
            /// Gets the error.
            /// </summary>
            public Exception Error { get; }

            public GeneralErrorEvent(Exception error)
            {
                this.Error = error;
            }
        }
        /// <summary>
        /// Defines the <see cref="ServiceLookupErrorEvent"/> event class.
        /// </summary>
        /// <seealso cref="Common.Stateful.StatefulObject.EventBase" />
        private class ServiceLookupErrorEvent : StatefulObject.EventBase
        {
            /// <summary>
            /// Gets the service resolver element containing the response (transmitted from the service-resolver service).
            /// </summary>
            public ServiceResolverElement SRE { get; }
            /// <summary>
            /// Initializes a new instance of the <see cref="ServiceLookupErrorEvent"/> class.
            /// </summary>
            /// <param name="sre">The <see cref="ServiceResolverElement"/> received in response from the service-resolver service.</param>
            public ServiceLookupErrorEvent(ServiceResolverElement sre)
            {
                this.SRE = sre;
            }
        }
        /// <summary>
        /// Defines the <see cref="ServiceUnavailableErrorEvent"/> event class.
        /// </summary>
        /// <seealso cref="Common.Stateful.StatefulObject.EventBase" />
        private class ServiceUnavailableErrorEvent : StatefulObject.EventBase { }
        #endregion
    }
}
