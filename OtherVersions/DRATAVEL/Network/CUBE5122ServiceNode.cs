/*
 * Runs a relay service node that turns incoming relay requests into dispatcher calls and streams
 * serialized replies back to the sender. Requests are handled directly on the receive path, while
 * initialization, connection changes, service publication and notification delivery run as queued
 * events through handlers registered in the constructor. Authentication requests drive one
 * protocol instance per session; completed exchanges register a ticket under a fresh access token,
 * and later requests carrying that token in their setup data get a ticket-backed call context.
 * Subscriptions attach the sender's address to a per-user notification callback, and anchors
 * forwarded to that callback are batched into advisory messages sent to every recorded address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.XPath;
using Common;
using Common.Collections;
using Common.Stateful;
using Common.X509;
using BRIVOTEC.Components;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.P4759;
using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Network.Relay;
using DRATAVEL.Security;
using DRATAVEL.Serialization;
using Serialization.S4450;
using BRIVOTEC.Network.Logical.Data;

namespace DRATAVEL.Network
{
    /// <summary>
    /// Acts as the authenticated relay service, as host for authentication protocol instances, and
    /// as a certificate map keyed by the base32 form of a certificate's outer key identifier.
    /// </summary>
    internal class CUBE5122ServiceNode : AuthenticatedService, IAuthenticationProtocolHost, ICertificateKeyMap
    {
        /// <summary>
        /// Entered once from Initial during initialization; it only marks that the node is running.
        /// </summary>
        private class Listening : StateBase { }
        /// <summary>
        /// Waitable, so Initialize can hand the event's Task to its caller.
        /// </summary>
        private class InitializeEvent : WaitableEventTaskBase<int> { }
        private class ConnectionChangeEvent : EventBase { }
        private class ServicePublishEvent : EventBase { }
        /// <summary>
        /// Carries the publication task's exception, which is null when publication succeeded.
        /// </summary>
        private class ServicePublishCompleteEvent : EventBase
        {
            public Exception Error { get; }
            public ServicePublishCompleteEvent(Exception error)
                => Error = error;
        }
        private class IndicateNotificationEvent : EventBase
        {
            public NotificationCallback CB { get; }
            public IndicateNotificationEvent(NotificationCallback cb)
                => CB = cb;
        }
        /// <summary>
        /// One instance per user name holds the recipient addresses of that user's subscriptions
        /// and the anchor keys still waiting to be announced.
        /// </summary>
        private class NotificationCallback : INotificationReceiver
        {
            public string UserName { get; }
            public string Instance { get; }
            public OrderedSet<NetworkAddress> NetworkAddresses { get; } = new OrderedSet<NetworkAddress>();
            /// <summary>
            /// Uses a content comparer, so two different arrays with the same bytes count as one
            /// pending anchor.
            /// </summary>
            public OrderedSet<byte[]> PendingAnchors { get; } = new OrderedSet<byte[]>(ByteArrayComparer.Instance);
            public CUBE5122ServiceNode Parent { get; }
            private readonly object SyncRoot = new object();
            public NotificationCallback(CUBE5122ServiceNode parent, string username, string instance)
            {
                // OnSubscribe passes a null instance, so Instance becomes "default".
                Parent = parent; UserName = username; Instance = instance ?? "default";
            }
            /// <summary>
            /// Only the change from an empty set to one pending anchor queues an event; later
            /// anchors join the batch that event will send. Example: keys A, B, A arrive before the
            /// handler runs: A queues the event, B is added silently, the second A is a duplicate,
            /// and one advisory carries {A, B}.
            /// </summary>
            public void ForwardNotification(byte[] anchorkey)
            {
                bool signal = false;
                lock (PendingAnchors)
                    if (PendingAnchors.Add(anchorkey) && 1 == PendingAnchors.Count)
                        signal = true;
                if (signal)
                    Parent.QueueEvent<IndicateNotificationEvent>(new IndicateNotificationEvent(this));
            }
        }
        /// <summary>
        /// In-progress authentication exchanges keyed by session identifier, so several round trips
        /// from one peer reach the same protocol object.
        /// </summary>
        private readonly Dictionary<string, IAuthenticationProtocol> _apmap
             = new Dictionary<string, IAuthenticationProtocol>();
        /// <summary>
        /// A later certificate with the same key identifier replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, X509Certificate2> _certmap = new Dictionary<string, X509Certificate2>();
        private readonly Dictionary<string, NotificationCallback> _ncblist = new Dictionary<string, NotificationCallback>();
        /// <summary>
        /// Keyed by access token bytes with a content comparer, so a token decoded from a request
        /// matches the array created in Register.
        /// </summary>
        private readonly Dictionary<byte[], IContingentAccessTicket> _tickets;
        /// <summary>
        /// The host certificate is fetched and registered on first access, which happens when the
        /// first authentication request arrives.
        /// </summary>
        private readonly Lazy<X509Certificate2> _certificate;
        /// <summary>
        /// Seconds of the pending publication timer, with 0 meaning no publication pending; the
        /// publish handlers ignore their events while it is 0.
        /// </summary>
        private double _publishscheduled;
        private X509Certificate2 Certificate => _certificate.Value;
        private IWebDispatcher Dispatcher => Server.Dispatcher;
        private ICUBEBinarySerializer Serializer => CUBE4450Serializer.Instance;
        private CUBE5122Server Server { get; }

        /// <summary>
        /// Sets up handlers and the connection-change hook only; no publication is scheduled until
        /// Initialize runs.
        /// </summary>
        public CUBE5122ServiceNode(CUBE5122Server server, INetworkAdapter adapter, NetworkAddress address)
             : base(adapter, address)
        {
            Server = server;
            Adapter.ConnectionChange += OnNetworkConnectionChange;
            _tickets = new Dictionary<byte[], IContingentAccessTicket>(new ByteArrayComparer());
            _certificate = new Lazy<X509Certificate2>(ValidateCertificate);
            AddHandler<InitializeEvent>(ProcessInitialize);
            AddHandler<ConnectionChangeEvent>(ProcessConnectionChange);
            AddHandler<ServicePublishEvent>(ProcessServicePublish);
            AddHandler<ServicePublishCompleteEvent>(ProcessServicePublishComplete);
            AddHandler<IndicateNotificationEvent>(ProcessIndicateEvent);
        }

        public bool ShowAPI => ClassTrace.IsTraceEnabled(typeof(CUBERepositoryRelayAPITraceFlag));
        protected override bool ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(CUBERepositoryRelayEventsTraceFlag));
        protected override bool ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(CUBE5122VerboseTraceFlag));
        protected bool ShowAuthentication => false;
        protected bool ShowNotifications => true;

        /**** SERVICE METHODS ****/

        private X509Certificate2 ValidateCertificate()
        {
            X509Certificate2 certificate = ((ICubeRepositoryDispatcher)Server.Dispatcher).Security.EndCertificate;
            // Registering the host certificate makes it resolvable through
            // ICertificateKeyMap.Lookup like any accepted client certificate.
            RegisterCertificate(certificate);
            Trace(true, $"M5161-13: using host certificate {certificate.Subject.Quote()}:",
                  CommonX509Methods.ToDebugString(new X509Certificate2Collection(certificate)));
            return certificate;
        }

        /// <summary>
        /// Returns true at once; the request is processed asynchronously in ProcessRelay, and
        /// failures reach the sender as an error indication rather than through this return value.
        /// </summary>
        protected override bool OnRelayRequestReceived(RelayMessage request)
        {
            ProcessRelay(request);
            return true;
        }

        // request processor entry point
        private async void ProcessRelay(RelayMessage request)
        {
            RelayMessage response;
            IFunctionCallContext fcc;
            try
            {
                // An unknown access token throws here, so the catch below turns it into an error
                // indication.
                fcc = EstablishCallContext(request);
                response = RelayMessage.CreateResponse(request);
                response.Timestamp = UniqueTimeSource.GetUniqueTime();
                await ProcessAPIRequest(fcc, request, response);
            }
            catch (Exception ex)
            {
                Warning(true, $"W5123-10: CUBE request processing error: {ex.Message}", ex);
                SendErrorIndication(request, ex);
            }
        }

        /// <summary>
        /// Initialization runs on the event path; the returned Task belongs to the queued event.
        /// </summary>
        public Task Initialize()
            => QueueEvent<InitializeEvent>(new InitializeEvent()).Task;

        /// <summary>
        /// The incoming token argument is replaced by a new token made from the ticket. The ticket
        /// is stored under the token bytes so later requests presenting the token resolve it, and
        /// its client certificate is recorded in the database.
        /// </summary>
        AccessTokenInfo IAuthenticationProtocolHost.Register(IContingentAccessTicket cticket, AccessTokenInfo token, int options)
        {
            token = AccessTokenFactory.CreateAccessToken(cticket);
            Trace(ShowVerbose, LogSeverity.Verbose,
                $"R5161-12: user {cticket.UserName.Quote()} register ticket, token {token.AccessToken.ToHex()}:",
                cticket.ToDebugString(), token.ToDebugString());
            lock (_tickets) _tickets[token.AccessToken] = cticket;
            RegisterAccessTicket(cticket);
            return token;
        }
        /// <summary>
        /// Accepted certificates are registered so protocol key lookups can find them by key
        /// identifier.
        /// </summary>
        bool IAuthenticationProtocolHost.Validate(X509Certificate2 cert, string purpose)
        {
            bool accepted = Dispatcher.CheckClientCertificate(cert);
            if (accepted) RegisterCertificate(cert);
            else Warning(true, $"R5161-12: client certificate {cert.Subject.Quote()} was not accepted.");
            return accepted;
        }

        X509Certificate2 ICertificateKeyMap.Lookup(string keyid)
             => LookupCertificate(keyid);
        bool ICertificateKeyMap.Insert(X509Certificate2 cert)
        {
            Trace(true, LogSeverity.Debug, $"R5161-12: TODO: insert certificate {cert.Subject.Quote()}!");
            return true;
        }
        private async Task ProcessAPIRequest(IFunctionCallContext fcc, RelayMessage request, RelayMessage response)
        {
            Stream trailer = null;
            // Only the leading serialized object is read here; for a put, the rest of the body is
            // the content.
            object input = Serializer.DeserializeFromStream<object>(request.Body);
            Trace(ShowAPI, LogSeverity.Verbose, $"M5123-09: ====> [{input}] as {fcc.Ticket.UserName.Quote()} ...", input.ToDebugString());
            object output;
            switch (input)
            {
                case AuthenticationRequest authreq:
                    output = ProcessAuthenticationRequest(fcc, request, authreq);
                    break;
                case GetRequest rget:
                    // The get response's content stream is sent as a trailer after the serialized
                    // response.
                    GetResponse gr = CUBERequestDispatcher.DispatchGet(fcc, rget);
                    trailer = gr.Content;
                    output = gr;
                    break;
                case PutRequest rput:
                    // The dispatcher reads the put content from whatever remains of the request
                    // body after deserialization.
                    rput.Content = request.Body;
                    output = await CUBERequestDispatcher.DispatchPut(fcc, rput);
                    break;
                case SubscribeRequest rs:
                    // The sender is recorded as a notification recipient before the subscription
                    // is dispatched.
                    OnSubscribe(fcc, rs, request);
                    output = CUBERequestDispatcher.Dispatch(fcc, rs);
                    break;
                default:
                    output = CUBERequestDispatcher.Dispatch(fcc, input);
                    break;
            }
            Trace(ShowAPI, LogSeverity.Verbose, $"M5123-09: <==== [{output}] ...", output.ToDebugString());

            Send(response);    // synch call before async stream
            // Output is serialized into memory first and then copied to the response body
            // asynchronously.
            using (var buffer = new MemoryStream())
            {
                Serializer.SerializeToStream(buffer, output);
                buffer.Position = 0;
                await buffer.CopyToAsync(response.Body);
            }
            if (trailer != null)
                await new CopyStreamAsync(trailer, response.Body).Run(default);
            await response.Body.FlushAsync();
        }

        // service publish timeout
        private void ProcessServicePublish(ServicePublishEvent e)
        {
            // Publication runs only while a timer is marked pending; any other publish event is
            // reported as unhandled.
            if (_publishscheduled > 0)
            {
                Trace(ShowVerbose, $"R5170-03: service {Server.ServiceName.Quote()} publication ...");
                // The continuation queues a completion event, so the result is handled on the
                // event path and not on the task's thread.
                ServicePublishAsync(Server.ServiceName,false)
                    .ContinueWith(t => QueueEvent<ServicePublishCompleteEvent>(new ServicePublishCompleteEvent(t.Exception)));
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessServicePublishComplete(ServicePublishCompleteEvent e)
        {
            if (_publishscheduled > 0)
            {
                // The reset is needed before rescheduling: after one 30s cycle the field already
                // holds 30, and ScheduleServicePublication(30.0) would otherwise see an equal
                // value and set no timer.
                _publishscheduled = 0;
                if (e.Error != null)
                {
                    Exception error = e.Error.PruneToSignificant();
                    Warning(true, $"R5170-03: service {Server.ServiceName.Quote()} publication failed:\n{error.ToSummaryString()}", error);
                }
                else Trace(ShowVerbose, "R5170-03: service publication completed.");
                // Success or failure, the next publication follows 30 seconds later, so
                // publication repeats for as long as the node runs.
                ScheduleServicePublication(30.0); // schedule republication in 30s
            }
            else ReportUnhandledEvent(e);
        }

        // set (or cancel) wakeup for service publication
        private void ScheduleServicePublication(double timeout)
        {
            // A timeout equal to the pending one is treated as already scheduled. For example, two
            // connection changes in a row both request 1.0, and the second does nothing.
            if (timeout != _publishscheduled)
            {
                if (timeout > 0)
                {
                    _publishscheduled = timeout;
                    Trace(ShowVerbose, $"R5170-03: schedule service publication in {timeout:0.000}s ...");
                    Timers.SetTimeout(this, timeout, () => QueueEvent<ServicePublishEvent>(new ServicePublishEvent()));
                }
                else Timers.CancelTimeout(this);
            }
        }

        /// <summary>
        /// A connection change requests publication in 1s.
        /// </summary>
        private void ProcessConnectionChange(ConnectionChangeEvent e) => ScheduleServicePublication(1.0);
        private void ProcessInitialize(InitializeEvent e)
        {
            // Only the first initialization is accepted; a repeated Initialize is reported as
            // unhandled.
            if (State is StatefulObject.Initial)
            {
                SetState(new Listening());
                ScheduleServicePublication(0.5);
            }
            else ReportUnhandledEvent(e);
        }

        private void ProcessIndicateEvent(IndicateNotificationEvent e)
        {
            SendNotificationMessages(e.CB);
        }

        private AuthenticationResponse ProcessAuthenticationRequest(IFunctionCallContext fcc, RelayMessage message, AuthenticationRequest authq)
        {
            // The session identifier comes from the message, so consecutive steps of one exchange
            // reuse the same protocol instance.
            string sid = DeriveSessionIdentifier(message);
            IAuthenticationProtocol prot = GetAuthenticationProtocolInstance(sid, Certificate, authq.ProtocolIdentifier);
            AuthenticationResponse r = new AuthenticationResponse();
            r.Data = prot.Transact(authq.Data);
            // Dropping a completed instance means the next request from that session starts a new
            // exchange.
            if (prot.IsCompleted) RemoveAuthenticationProtocolInstance(sid);
            Trace(ShowAuthentication, prot.IsCompleted ? LogSeverity.Information : LogSeverity.Verbose,
                $"R5201-11: CRRP authentication host I/O:", authq.ToDebugString(), r.ToDebugString());
            return r;
        }
        private IAuthenticationProtocol GetAuthenticationProtocolInstance(string sid, X509Certificate2 cert, string protocolIdentifier)
        {
            IAuthenticationProtocol prot;
            lock (_apmap)
            {
                if (!_apmap.TryGetValue(sid, out prot))
                {
                    // The node is passed as host, so the protocol's Register and Validate calls
                    // land in this class.
                    prot = new P4759AuthServer(this, cert);
                    _apmap.Add(sid, prot);
                }
            }
            return prot;
        }
        private void RemoveAuthenticationProtocolInstance(string sid)
        {
            lock (_apmap) _apmap.Remove(sid);
        }

        private void RegisterCertificate(X509Certificate2 cert)
        {
            // This base32 key string is the same form that Lookup receives.
            string base32 = cert.GetOuterKeyIdentifier().ToBase32();
            lock (_certmap)
            {
                _certmap[base32] = cert;
                Trace(ShowVerbose, $"M5161-14: client certificate {cert.Subject.Quote()} key {base32} registered.", cert.ToPrintableString());
            }
        }
        private X509Certificate2 LookupCertificate(string keyid)
        {
            X509Certificate2 cert;
            lock (_certmap) _certmap.TryGetValue(keyid, out cert);
            return cert;
        }
        private void RegisterAccessTicket(IContingentAccessTicket cticket)
        {
            // Records the client certificate parameters under the base32 ticket key through the
            // database accessor.
            IDRATAVELDA rd = Dispatcher.GetDatabaseAccessor(null);
            AuthRequestParameters certparam;
            string keyid = cticket.TicketKey.ToBase32();
            certparam = new AuthRequestParameters();
            CertificateConverter.PopulateCertificateParameters(cticket.ClientCertificate, certparam);
            rd.AuthClientCertificate(keyid, certparam);
            Trace(ShowAuthentication, $"R5162-05: CUBE access ticket [{cticket}] registered.");
        }

        // called on network connection state change
        private void OnNetworkConnectionChange(object sender, EventArgs e)
        {
            Trace(ShowVerbose, "R5166-13: network connection change ...");
            QueueEvent<ConnectionChangeEvent>(new ConnectionChangeEvent());
        }

        // called on network routing change
        private void OnNetworkRoutingChange(object sender, EventArgs e)
        {
            Trace(true, LogSeverity.Debug, $"R5166-13: @OnNetworkRoutingChange: republish.");
        }

        /**** NOTIFICATION METHODS ****/

        private NotificationCallback GetCallback(IFunctionCallContext fcc, string username, string instance)
        {
            // The flag lets RegisterReceiver run outside the lock on _ncblist.
            bool register = false;
            NotificationCallback callback;
            lock (_ncblist)
            {
                // Keyed by user name alone, so every subscription by one user shares a single
                // callback.
                if (!_ncblist.TryGetValue(username, out callback))
                {
                    callback = new NotificationCallback(this, username, instance);
                    _ncblist.Add(username, callback);
                    Trace(ShowNotifications, $"M5171-05: CRRP user {username.Quote()} notification callback added.");
                    register = true;
                }
            }
            if (register)
                fcc.Notifications.RegisterReceiver(callback);

            return callback;
        }

        // called on client subscription notification
        private void OnSubscribe(IFunctionCallContext fcc, SubscribeRequest subscribe, RelayMessage request)
        {
            string username = fcc.Ticket.UserName, instance = null;
            NotificationCallback callback = GetCallback(fcc, username, instance);
            // Add returns false for an address already recorded, so only new recipients are
            // traced.
            if (callback.NetworkAddresses.Add(request.Sender))
                Trace(ShowNotifications, $"M5171-05: CRRP user {username.Quote()} notification recipient {request.Sender} registered.");
        }

        private void SendNotificationMessages(NotificationCallback cb)
        {
            // Anchors are copied and cleared under the lock, so anchors forwarded during sending
            // start a new batch and queue their own event when the count goes from 0 to 1.
            OrderedSet<byte[]> anchors = new OrderedSet<byte[]>(ByteArrayComparer.Instance);
            lock (cb.PendingAnchors)
            {
                foreach (byte[] anchor in cb.PendingAnchors) anchors.Add(anchor);
                cb.PendingAnchors.Clear();
            }
            // Each recorded address gets its own message carrying the same anchor set.
            foreach (NetworkAddress addr in cb.NetworkAddresses)
            {
                NotificationAdvise advise = new NotificationAdvise();
                advise.AnchorSet = new StreamKeySet().WithStreamKeys(anchors);
                RelayMessage message = new RelayMessage();
                message.Recipient = addr; message.Sender = Address;
                Serializer.SerializeToStream(message.Body, advise);
                Send(message);
                Trace(ShowNotifications, $"R5163-12: send notification [{message}]", advise.ToDebugString());
                message.Body.FlushAsync();
            }
        }

        private IFunctionCallContext EstablishCallContext(RelayMessage request)
        {
            IFunctionCallContext fcc;
            IAuthorizationTicket authticket;
            IContingentAccessTicket cticket = null;

            RelaySetupData setup = request.Setup;
            // Matches only when setup is non-null and carries a non-null access token.
            if (setup is { AccessToken: { } accesstoken })
            {
                lock (_tickets)
                {
                    // A token that is present but unknown fails the call, while a missing token
                    // only logs a warning and continues without a ticket.
                    if (!_tickets.TryGetValue(accesstoken, out cticket))
                        throw new AccessTicketException($"W5161-18: ticket not found, bad access-token.");
                }
            }
            else Warning(ShowAuthentication, $"W5203-11: access token not present in [{request}].");

            IAuthenticationSession session = AuthMgr.AcquireSession(request.Sender, request.Recipient, false, true);
            Trace(ShowAuthentication, $"M5203-12: CRRP service call{(session != null ? $" session [{session}]" : "")}{(cticket != null ? $" ticket [{cticket}]" : "")} ...");

            // authenticate incoming connection and establish authorization ticket
            if (session != null)
            {
                if (cticket != null)
                    authticket = CreateTicket(cticket, session);
                else authticket = CreateTicket(session);
            }
            else    /* no session->anon ctx */
            {
                Warning(true, "R5123-15: session unavailable -> anonymous");
                authticket = CreateAnonymousTicket();
            }
            // The call context ties the server's dispatcher to the chosen authorization ticket;
            // every dispatcher call in ProcessAPIRequest runs under it.
            fcc = new CUBE5122CallContext(Server.Dispatcher, authticket);
            return fcc;
        }
        private IAuthorizationTicket CreateAnonymousTicket()
             => new AuthorizationTicket { UserName = "anonymous" };

        private IAuthorizationTicket CreateTicket(IContingentAccessTicket cat, IAuthenticationSession session)
             => new CUBE5122AuthorizationTicket(cat, session);

        /// <summary>
        /// Returns the same anonymous ticket as CreateAnonymousTicket; the session only appears in
        /// the trace.
        /// </summary>
        private IAuthorizationTicket CreateTicket(IAuthenticationSession session)
        {
            IAuthorizationTicket ticket = CreateAnonymousTicket();
            if (ShowVerbose)
                Trace(true, LogSeverity.Trace, $"R5123-16: ticket for anonymous authentication",
                    session.ToDebugString(), ticket.ToDebugString());
            return ticket;
        }

        /// <summary>
        /// Answers the request with an error summary. Any failure while building or sending it is
        /// logged and reported as false instead of being thrown.
        /// </summary>
        private bool SendErrorIndication(RelayMessage request, Exception error)
        {
            try
            {
                ErrorIndication message = new ErrorIndication();
                message.ErrorMessage = error.ToSummaryString();

                RelayMessage response = RelayMessage.CreateResponse(request);
                response.Timestamp = UniqueTimeSource.GetUniqueTime();
                Serializer.SerializeToStream(response.Body, message);
                // Here the body is fully written and flushed before Send, whereas
                // ProcessAPIRequest sends first and streams the body afterwards.
                response.Body.Flush();
                Send(response);
                return true;
            }
            catch (Exception other)
            {
                Warning(true, $"W5123-11: failed to deliver error message:", other);
                return false;
            }
        }
    }
}
