/*
 * Serves relay requests arriving at one network address. Each request first gets a call context
 * built from its access token and session. Its body is then deserialized into a request object,
 * dispatched by type, and the serialized result is sent back, optionally followed by a content
 * stream. Authentication exchanges run through per-session protocol instances that call Register
 * and Validate, which fill the token and certificate maps used later. Control work runs as queued
 * events: initialization enters Listening and starts a repeating service publication.
 * Subscriptions attach the sender to a per-user callback whose notification anchors are batched
 * and sent to every recorded address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using DORLERIA.Security;
using DORLERIA.Streams;
using Common;
using Common.Stateful;
using Common.Collections;
using Serialization.S4450;
using Security.Context;

using BRIVOTEC.Components;
using BRIVOTEC.Components.Security;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.P4759;

using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Serialization;
using DRATAVEL.Security;
using DRATAVEL.Network.Relay;

namespace DRATAVEL.Network
{
    /// <summary>
    /// Serves as the authentication host and certificate key map for the P4759AuthServer instances
    /// it creates, so they register tickets and resolve certificates through this node.
    /// </summary>
    internal class CUBE5122ServiceNode : AuthenticatedService, IAuthenticationProtocolHost, ICertificateKeyMap
    {
        /// <summary>
        /// Gates the request and result traces written by ProcessAPIRequest.
        /// </summary>
        public bool ShowAPI => ClassTrace.IsTraceEnabled(typeof(CUBERepositoryRelayAPITraceFlag));

        protected override bool ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(CUBERepositoryRelayEventsTraceFlag));

        protected override bool ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(CUBE5122VerboseTraceFlag));

        /// <summary>
        /// Always true, so callback and recipient registrations are always traced.
        /// </summary>
        protected bool ShowNotifications => true;

        /// <summary>
        /// Resolved on first use by ValidateCertificate, which happens when the first
        /// authentication request needs the host certificate.
        /// </summary>
        private X509Certificate2 Certificate => _certificate.Value;
        private IWebDispatcher Dispatcher => Server.Dispatcher;
        private CUBE5122Server Server { get; }

        private ICUBEBinarySerializer Serializer => CUBE4450Serializer.Instance;
        private readonly Lazy<X509Certificate2> _certificate;
        /// <summary>
        /// Open authentication exchanges keyed by session identifier; an entry stays until its
        /// protocol reports completion.
        /// </summary>
        private readonly Dictionary<string, IAuthenticationProtocol> _apmap = new Dictionary<string, IAuthenticationProtocol>();
        /// <summary>
        /// Keys are compared by byte content through ByteArrayComparer, because arrays otherwise
        /// compare by reference and a token deserialized from a request would never match the
        /// registered array.
        /// </summary>
        private readonly Dictionary<byte[], IContingentAccessTicket> _tickets;
        /// <summary>
        /// Certificates keyed by base-32 key identifier, filled with the host certificate and with
        /// client certificates the dispatcher accepted.
        /// </summary>
        private readonly Dictionary<string, X509Certificate2> _certmap = new Dictionary<string, X509Certificate2>();
        /// <summary>
        /// One callback per user name; later subscriptions by the same user reuse it and only add
        /// addresses.
        /// </summary>
        private readonly Dictionary<string, NotificationCallback> _ncblist = new Dictionary<string, NotificationCallback>();
        /// <summary>
        /// Delay in seconds of the pending publication, 0 when none is pending; publish and
        /// publish-complete events are acted on only while it is positive.
        /// </summary>
        private double _publishscheduled;

        public CUBE5122ServiceNode(CUBE5122Server server, INetworkAdapter adapter, NetworkAddress address)
            : base(adapter, address)
        {
            Server = server;
            // Adapter connection changes are only turned into a queued ConnectionChangeEvent.
            Adapter.ConnectionChange += OnNetworkConnectionChange;
            _tickets = new Dictionary<byte[], IContingentAccessTicket>(new ByteArrayComparer());
            _certificate = new Lazy<X509Certificate2>(ValidateCertificate);
            // Events queued later through QueueEvent are routed by type to these handlers.
            AddHandler<InitializeEvent>(ProcessInitialize);
            AddHandler<ConnectionChangeEvent>(ProcessConnectionChange);
            AddHandler<ServicePublishEvent>(ProcessServicePublish);
            AddHandler<ServicePublishCompleteEvent>(ProcessServicePublishComplete);
            AddHandler<IndicateNotificationEvent>(ProcessIndicateEvent);
        }

        /// <summary>
        /// Loads the host certificate without the flag set, registers it under its key identifier
        /// so Lookup can resolve the node's own key, and traces it; the Lazy runs this once.
        /// </summary>
        private X509Certificate2 ValidateCertificate()
        {
            var cert = Server.Dispatcher.Security.GetX509Certificate2(false);
            RegisterCertificate(cert);
            Trace(true, string.Concat(
                "M5161-13: using host certificate ", cert.Subject.Quote(), ":"),
                new X509Certificate2Collection(cert).ToDebugString());
            return cert;
        }

        #region base class overrides

        /// <summary>
        /// Returns true at once; ProcessRelay continues without being awaited, so its failures
        /// reach the client only as an error indication.
        /// </summary>
        protected override bool OnRelayRequestReceived(RelayMessage request)
        {
            // Process CRRP request.
            ProcessRelay(request);
            return true;
        }

        /// <summary>
        /// Any exception from building the context, deserializing, dispatching or sending is logged
        /// and answered with an ErrorIndication for the same request.
        /// </summary>
        private async void ProcessRelay(RelayMessage request)
        {
            try
            {
                var fcc = EstablishCallContext(request);
                // Created and stamped before dispatch; ProcessAPIRequest only fills and sends it.
                var response = RelayMessage.CreateResponse(request);
                response.Timestamp = UniqueTimeSource.GetUniqueTime();

                await ProcessAPIRequest(fcc, request, response);
            }
            catch (Exception ex)
            {
                Warning(true, "W5123-10: CUBE request processing error: " + ex.Message, ex);
                SendErrorIndication(request, ex);
            }
        }

        // Initialize service node.
        public Task Initialize() => QueueEvent(new InitializeEvent()).Task;

        // IAuthenticationProtocolHost
        AccessTokenInfo IAuthenticationProtocolHost.Register(IContingentAccessTicket cticket, AccessTokenInfo token, int options)
        {
            // A fresh token is created from the ticket in place of the one passed in; it is stored
            // so later requests presenting it resolve to this ticket.
            token = BRIVOTEC.Security.AccessTokenFactory.CreateAccessToken(cticket);
            Trace(ShowVerbose, LogSeverity.Trace, "R5161-12: user " + cticket.UserName.Quote() + " register ticket:",
                cticket.ToDebugString(), token.ToDebugString());
            lock (_tickets) _tickets[token.AccessToken] = cticket;
            RegisterAccessTicket(cticket);
            return token;
        }

        /// <summary>
        /// Only certificates the dispatcher accepts enter the key map; a rejected one is logged and
        /// reported as false to the protocol.
        /// </summary>
        bool IAuthenticationProtocolHost.Validate(X509Certificate2 cert, string purpose)
        {
            bool valid = Dispatcher.CheckClientCertificate(cert);
            if (valid)
            {
                RegisterCertificate(cert);
            }
            else
            {
                Warning(true, "R5161-12: client certificate " + cert.Subject.Quote() + " was not accepted.");
            }
            return valid;
        }

        X509Certificate2 ICertificateKeyMap.Lookup(string keyid)
        {
            // Returns null for a key identifier that was never registered.
            return LookupCertificate(keyid);
        }

        bool ICertificateKeyMap.Insert(X509Certificate2 cert)
        {
            Trace(true, LogSeverity.Highlight, "R5161-12: TODO: insert certificate " + cert.Subject.Quote() + "!");
            return true;
        }

        #endregion

        #region private implementation

        /// <summary>
        /// Deserializes the body as one object and chooses the handler by its runtime type. A
        /// GetRequest result may carry a content stream appended after the serialized result, and a
        /// PutRequest receives the request body so its handler reads the rest from the same stream.
        /// </summary>
        private async Task ProcessAPIRequest(IFunctionCallContext fcc, RelayMessage request, RelayMessage response)
        {
            Stream trailer = null;
            var input = Serializer.DeserializeFromStream<object>(request.Body);
            Trace(ShowAPI, LogSeverity.Trace, "M5123-09: ====> [" + input + "] as " + fcc.Ticket.UserName.Quote() + " ...", Common.ObjectDebugFormatter.ToDebugString(input));

            object output;
            switch (input)
            {
                case AuthenticationRequest auth:
                    output = ProcessAuthenticationRequest(fcc, request, auth);
                    break;

                case GetRequest get:
                    var val = CUBERequestDispatcher.DispatchGet(fcc, get);
                    trailer = val.Content;
                    output = val;
                    break;

                case PutRequest put:
                    put.Content = request.Body;     // ==> pass to handler to read...
                    output = await CUBERequestDispatcher.DispatchPut(fcc, put);
                    break;

                // The sender is recorded as a notification recipient before the subscribe request
                // itself is dispatched.
                case SubscribeRequest subscribe:
                    OnSubscribe(fcc, subscribe, request);
                    output = CUBERequestDispatcher.Dispatch(fcc, subscribe);
                    break;

                default:
                    output = CUBERequestDispatcher.Dispatch(fcc, input);
                    break;
            }

            Trace(ShowAPI, LogSeverity.Trace, "M5123-09: <==== [" + output + "] ...", Common.ObjectDebugFormatter.ToDebugString(output));

            // The response is sent before its body is written, so the result and any trailer are
            // written into a stream already handed over; the final Flush pushes out what was
            // written.
            Send(response);
            Serializer.SerializeToStream(response.Body, output);

            if (trailer != null)
            {
                // Only a Get result with non-null Content adds a trailer; all other results are
                // sent as the serialized object alone.
                var copy = new CopyStreamAsync(trailer, response.Body);
                await copy.Run();
            }
            response.Body.Flush();
        }

        #region control events

        private void ProcessInitialize(InitializeEvent e)
        {
            // Only the initial state accepts initialization: it moves to Listening and schedules
            // the first publication after 0.5 s; any other state reports the event as unhandled.
            if (State is StatefulObject.Initial)
            {
                SetState(new Listening());
                ScheduleServicePublication(0.5);
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessConnectionChange(ConnectionChangeEvent e)
        {
            // If a 1 s publication is already pending this has no effect; a different pending
            // delay is replaced by a new 1 s timeout.
            ScheduleServicePublication(1d);
        }

        private void ProcessServicePublish(ServicePublishEvent e)
        {
            // Ignored unless a publication is pending; the asynchronous publish ends by queueing
            // ServicePublishCompleteEvent carrying its exception, which is null unless the task
            // faulted.
            if (0 < _publishscheduled)
            {
                Trace(ShowVerbose, "R5170-03: service " + Server.ServiceName.Quote() + " publication ...");
                ServicePublishAsync(Server.ServiceName, false)
                    .ContinueWith(t => QueueEvent(new ServicePublishCompleteEvent(t.Exception)));
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessServicePublishComplete(ServicePublishCompleteEvent e)
        {
            if (0 < _publishscheduled)
            {
                // Clearing first is required: ScheduleServicePublication skips a delay equal to
                // the stored one, so without it a pending 30 would block the next 30 s
                // republication. Success and failure both lead to that republication.
                _publishscheduled = 0;
                if (e.Error != null)
                {
                    Warning(true, "R5170-03: service publication failed:", e.Error);
                }
                else
                {
                    Trace(ShowVerbose, "R5170-03: service publication completed.");
                }
                ScheduleServicePublication(30);
            }
            else ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Example: with 1 pending, a call with 1 does nothing, while a call with 30 stores 30 and
        /// sets a new timeout; a delay of zero or less cancels this node's timeout.
        /// </summary>
        private void ScheduleServicePublication(double timeout)
        {
            if (timeout != _publishscheduled)
            {
                if (0 < timeout)
                {
                    _publishscheduled = timeout;
                    Trace(ShowVerbose, "R5170-03: schedule service publication in " + timeout.ToString("0.000") + "s ...");
                    Timers.SetTimeout(this, timeout, () => QueueEvent(new ServicePublishEvent { }));
                }
                else Timers.CancelTimeout(this);
            }
        }

        #endregion

        #region event notification

        private void ProcessIndicateEvent(IndicateNotificationEvent e)
        {
            // Sends one batch containing all anchors collected since the last one.
            SendNotificationMessages(e.Callback);
        }

        sealed class IndicateNotificationEvent : EventBase
        {
            public NotificationCallback Callback { get; }
            public IndicateNotificationEvent(NotificationCallback cb)
            {
                Callback = cb;
            }
        }

        /// <summary>
        /// Per-user receiver registered with the notification manager: it collects anchor keys of
        /// forwarded notifications and holds the addresses of the user's subscribers.
        /// </summary>
        sealed class NotificationCallback : INotificationReceiver
        {
            public string UserName { get; }

            public string Instance { get; }

            public CUBE5122ServiceNode Parent { get; }

            /// <summary>
            /// Each address is kept once, in the order first subscribed; every batch is sent to all
            /// of them.
            /// </summary>
            public OrderedSet<NetworkAddress> NetworkAddresses { get; } = new OrderedSet<NetworkAddress>();

            /// <summary>
            /// Anchors are deduplicated by content. The set is taken and emptied when notices are
            /// sent.
            /// </summary>
            public OrderedSet<byte[]> PendingAnchors { get; } = new OrderedSet<byte[]>(ByteArrayComparer.Instance);

            /// <summary>
            /// Guards PendingAnchors between ForwardNotification and TakePendingAnchors.
            /// </summary>
            private readonly object SyncRoot = new object();

            /// <summary>
            /// Copies and empties the pending set in one locked step, so anchors forwarded
            /// afterwards start a new batch and queue a new indication.
            /// </summary>
            public OrderedSet<byte[]> TakePendingAnchors()
            {
                var anchors = new OrderedSet<byte[]>(ByteArrayComparer.Instance);
                lock (SyncRoot)
                {
                    foreach (var anchor in PendingAnchors) anchors.Add(anchor);
                    PendingAnchors.Clear();
                }
                return anchors;
            }

            public NotificationCallback(CUBE5122ServiceNode parent, string username, string instance)
            {
                Parent = parent;
                UserName = username;
                // A null instance is stored as "default".
                Instance = instance ?? "default";
            }

            /// <summary>
            /// Only an anchor that takes the pending set from empty to one entry queues an
            /// IndicateNotificationEvent, outside the lock. Example: anchors A, B, A before the
            /// event runs give a single event and a batch of A and B.
            /// </summary>
            public void ForwardNotification(byte[] anchorkey)
            {
                bool indicate = false;
                lock (SyncRoot)
                {
                    if (PendingAnchors.Add(anchorkey))
                    {
                        if (1 == PendingAnchors.Count)
                        {
                            indicate = true;
                        }
                    }
                }

                if (indicate)
                {
                    Parent.QueueEvent(new IndicateNotificationEvent(this));
                }
            }
        }

        #endregion

        #region authentication

        private AuthenticationResponse ProcessAuthenticationRequest(IFunctionCallContext fcc, RelayMessage message, AuthenticationRequest authreq)
        {
            // The session identifier derived from the message selects the protocol instance, so a
            // multi-step exchange continues with the same instance across requests.
            var sid = DeriveSessionIdentifier(message, false);
            var ap = GetAuthenticationProtocolInstance(sid, Certificate);
            var rsp = new AuthenticationResponse { Data = ap.Transact(authreq.Data) };

            // Once the exchange completes the instance is dropped, and a later request from the
            // same session starts a new exchange.
            if (ap.IsCompleted)
            {
                // Remove instance.
                RemoveAuthenticationProtocolInstance(sid);
            }

            return rsp;
        }

        /// <summary>
        /// Creates a P4759AuthServer bound to this node and the host certificate on a session's
        /// first request; lookup and insertion share one lock, so concurrent requests for one
        /// session get the same instance.
        /// </summary>
        private IAuthenticationProtocol GetAuthenticationProtocolInstance(string sid, X509Certificate2 cert)
        {
            IAuthenticationProtocol ap;
            lock (_apmap)
            {
                if (!_apmap.TryGetValue(sid, out ap))
                {
                    ap = new P4759AuthServer(this, cert);
                    _apmap.Add(sid, ap);
                }
            }
            return ap;
        }

        private void RemoveAuthenticationProtocolInstance(string sid)
        {
            lock (_apmap)
            {
                _apmap.Remove(sid);
            }
        }

        #endregion

        #region certificate registry...

        private void RegisterCertificate(X509Certificate2 cert)
        {
            // NOTE: actually, standard name is subject-key-identifier
            var xkid = cert.GetDORLERIAKeyIdentifier().ToBase32();
            lock (_certmap)
            {
                // A certificate whose identifier is already present replaces the stored one.
                _certmap[xkid] = cert;
                Trace(ShowVerbose, "M5161-14: client certificate " + cert.Subject.Quote() + " key " + xkid + " registered.", cert.ToPrintableString());
            }
        }

        private X509Certificate2 LookupCertificate(string keyid)
        {
            X509Certificate2 cert;
            lock (_certmap)
            {
                _certmap.TryGetValue(keyid, out cert);
            }
            return cert;
        }

        // RegisterAccessTicket
        private void RegisterAccessTicket(IContingentAccessTicket cticket)
        {
            // Uses an accessor obtained without a ticket and records the base-32 ticket key with
            // parameters taken from the ticket's client certificate.
            var da = Dispatcher.GetDatabaseAccessor(null);

            var tkid = cticket.TicketKey.ToBase32();
            var reqp = new AuthRequestParameters();
            cticket.ClientCertificate.PopulateCertificateParameters(reqp);

            da.AuthClientCertificate(tkid, reqp);

            Trace(ShowVerbose, "R5162-05: CUBE access ticket " + cticket.UserName.Quote() + " registered.");
        }

        #endregion

        #region network changes...

        private void OnNetworkConnectionChange(object sender, EventArgs e)
        {
            // Only queues an event, so the change is handled by ProcessConnectionChange.
            Trace(ShowVerbose, "R5166-13: network connection change ...");
            QueueEvent(new ConnectionChangeEvent { });
        }

        private void OnNetworkRoutingChange(object sender, EventArgs e)
        {
            Trace(true, LogSeverity.Highlight, "R5166-13: @OnNetworkRoutingChange: republish.");
        }

        #endregion

        #region notification callbacks

        /// <summary>
        /// Keyed by user name alone: the instance given with the first subscription is kept, and
        /// later ones are not compared. Registration with the notification manager happens outside
        /// the lock and only for a newly created callback.
        /// </summary>
        private NotificationCallback GetCallback(IFunctionCallContext fcc, string username, string instance)
        {
            bool register = false;
            NotificationCallback cb;

            // Lock repository...
            lock (_ncblist)
            {
                if (!_ncblist.TryGetValue(username, out cb))
                {
                    cb = new NotificationCallback(this, username, instance);
                    _ncblist.Add(username, cb);
                    Trace(ShowNotifications, "M5171-05: CRRP user " + username.Quote() + " notification callback added.");
                    register = true;
                }
            }

            // Register new callback...
            if (register)
            {
                fcc.Notifications.RegisterReceiver(cb);
            }

            return cb;
        }

        // Associate subscriber with callback endpoint.
        private void OnSubscribe(IFunctionCallContext fcc, SubscribeRequest subscribe, RelayMessage request)
        {
            string username = fcc.Ticket.UserName;
            // Always null here, so every callback created through this path has instance
            // "default".
            string instance = null;

            // Register notification callback.
            var cb = GetCallback(fcc, username, instance);

            // Associate network address with callback.
            if (cb.NetworkAddresses.Add(request.Sender))
            {
                // Add returns false for an address already recorded, so repeat subscriptions from
                // one sender are not traced again.
                Trace(ShowNotifications, "M5171-05: CRRP user " + username.Quote() + " notification recipient " + request.Sender + " registered.");
            }
        }

        /// <summary>
        /// Takes the pending anchors once and sends the same anchor set to every recorded address,
        /// each in its own relay request from this node's address.
        /// </summary>
        private void SendNotificationMessages(NotificationCallback cb)
        {
            // Create notification advise from all pending notifications.
            var anchors = cb.TakePendingAnchors();
            foreach (var sadr in cb.NetworkAddresses)
            {
                var notification = new NotificationAdvise
                {
                    AnchorSet = new StreamKeySet().WithStreamKeys(anchors)
                };

                // Construct individual message(s) per recipient...
                var message = new RelayMessage(RelayMessage.CreateRequest());
                message.Recipient = sadr;
                message.Sender = Address;

                // Serialize Notification AVS to message stream.
                Serializer.SerializeToStream(message.Body, notification);

                Send(message);
                Trace(true, LogSeverity.Notice, "R5163-12: send notification [" + message + "]", notification.ToDebugString());

                message.Body.FlushAsync();
            }
        }

        #endregion

        #endregion

        #region common

        private IFunctionCallContext EstablishCallContext(RelayMessage request)
        {
            // A presented token must match a registered ticket or the request fails. An
            // authenticated session between recipient and sender then picks the ticket: token and
            // session give a CUBE5122AuthorizationTicket, a session alone gives an anonymous
            // ticket, and no session gives an anonymous ticket even when a token matched.
            var fcc = default(CUBE5122CallContext);
            var cticket = default(IContingentAccessTicket);
            var authkey = request.Setup?.AccessToken;   // the token the client sends; the adapter sets AuthenticationData on every request
            if (authkey != null)
            {
                lock (_tickets)
                {
                    if (!_tickets.TryGetValue(authkey, out cticket))
                    {
                        // Propagates to ProcessRelay, which logs it and answers with an error
                        // indication.
                        throw new ApplicationException("W5161-18: ticket not found, bad access-token.");
                    }
                }
            }

            // Find authorized session for communication.
            var session = SAM.AcquireSession(request.Recipient, request.Sender, true);
            IAuthorizationTicket auth;

            if (session != null)
            {
                if (cticket != null)
                {
                    // Create properly authorized ticket.
                    auth = CreateTicket(cticket, session);
                }
                else
                {
                    // Create certificate-only ticket.
                    auth = CreateTicket(session);
                }
            }
            else
            {
                // Create anonymous authorization ticket.
                auth = CreateAnonymousTicket();
            }

            fcc = new CUBE5122CallContext(Server.Dispatcher, auth);
            return fcc;
        }

        private IAuthorizationTicket CreateAnonymousTicket()
        {
            // Only the user name is set; all other properties keep their defaults.
            return new AuthorizationTicket
            {
                UserName = "anonymous"
            };
        }

        private IAuthorizationTicket CreateTicket(IContingentAccessTicket cat, AuthenticationSession session)
        {
            return new CUBE5122AuthorizationTicket(cat, session);
        }

        private IAuthorizationTicket CreateTicket(AuthenticationSession session)
        {
            // A session without an access ticket still yields an anonymous ticket; the session
            // appears only in the trace.
            IAuthorizationTicket ticket = CreateAnonymousTicket();
            Trace(ShowVerbose, LogSeverity.Debug,
                "R5123-16: ticket for anonymous authentication session " + session.Certificate?.Subject?.NetworkName + ":",
                session.ToDebugString(), ticket.ToDebugString());
            return ticket;
        }

        /// <summary>
        /// Returns whether the indication went out; unlike ProcessAPIRequest, the body is written
        /// and flushed before Send. A failure while building or sending is logged and reported as
        /// false.
        /// </summary>
        private bool SendErrorIndication(RelayMessage request, Exception error)
        {
            bool handled;
            try
            {
                var eind = new ErrorIndication { ErrorMessage = error.ToSummaryString() };
                var response = RelayMessage.CreateResponse(request);
                response.Timestamp = UniqueTimeSource.GetUniqueTime();
                Serializer.SerializeToStream(response.Body, eind);
                response.Body.Flush();
                Send(response);
                handled = true;
            }
            catch (Exception ex)
            {
                Warning(true, "W5123-11: failed to deliver error message:", ex);
                handled = false;
            }
            return handled;
        }

        #endregion

        #region nested types

        /// <summary>
        /// Entered by ProcessInitialize from the initial state.
        /// </summary>
        sealed class Listening : StateBase
        {
        }

        sealed class InitializeEvent : WaitableEventTaskBase<int>
        {
        }

        sealed class ConnectionChangeEvent : EventBase
        {
            public ConnectionChangeEvent()
            {
            }
        }

        sealed class ServicePublishEvent : EventBase
        {
            public ServicePublishEvent()
            {
            }
        }

        sealed class ServicePublishCompleteEvent : EventBase
        {
            /// <summary>
            /// Null when the publish task did not fault.
            /// </summary>
            public Exception Error { get; }
            public ServicePublishCompleteEvent(Exception error)
            {
                Error = error;
            }
        }

        #endregion
    }
}
