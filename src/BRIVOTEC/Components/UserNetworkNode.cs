/*
 * Base for a node that sits on a network adapter, answers incoming messages and sends its own
 * requests: service lookup, service publication, pings, single-message transactions and stream
 * transactions. Incoming traffic enters through INetworkNode.Transact and runs through the
 * OnTransact iterator, which sends responses to waiters and requests to OnRequestReceived or to
 * built-in ping and service-status replies; each yielded reply is traced and checked before it
 * goes back out. Outgoing requests go through Send, and their responses are matched by request
 * timestamp, either in a timestamp-keyed map of task-based waiters or in a list of blocking
 * waiters used by ServicePing. Lookup and publication are queued as TransactionEvent items on the
 * stateful object's event handling. A successful ServiceLookupAsync stores the first endpoint in
 * ServiceAddress, which later transactions and pings use when no target is given.
 */
using BRIVOTEC.Components.Data;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Exceptions;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BRIVOTEC.Components
{
    public abstract class UserNetworkNode : StatefulObject, INetworkNode
    {
        public INetworkAdapter Adapter { get; }
        public NetworkAddress Address { get; }
        /// <summary>
        /// Resolved from the adapter's services on every access, not cached.
        /// </summary>
        public IAuthenticationManager AuthMgr => Adapter.GetService<IAuthenticationManager>();
        /// <summary>
        /// Read only in Dispose: when true, disposing the node also disposes the adapter.
        /// </summary>
        public bool DisposeAdapterOnClose { get; set; }
        /// <summary>
        /// When false, incoming NetworkStatusMessage requests still count as processed but get no
        /// reply, so the sender never hears back.
        /// </summary>
        public bool IsPingServerEnabled { get; set; }
        /// <summary>
        /// Set by a successful ServiceLookupAsync; TransactMessage, TransactStream and ServicePing
        /// fall back to it when no recipient is given, and ServicePing fails its check while it is
        /// null.
        /// </summary>
        public NetworkAddress ServiceAddress { get; set; }
        public string Tag { get; set; }
        protected TimerScheduler Timers { get; }

        /// <summary>
        /// Virtual switches that subclasses override to turn on unprocessed-message warnings,
        /// per-message IO traces, service registration traces and verbose traces.
        /// </summary>
        public virtual bool ShowUnprocessed => true;
        public virtual bool ShowIO => false;
        public virtual bool ShowServiceRegistration => false;
        protected virtual Boolean Verbose => false;


        public UserNetworkNode(
            INetworkAdapter adapter,
            NetworkAddress address = null) : base()
        {
            Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            // Without an explicit address, the node gets one from NetworkAddressManager.
            Address = address ?? NetworkAddressManager.AllocateAddress("A");
            IsPingServerEnabled = true;            
            Timers = new TimerScheduler();

            // Events queued through QueueEvent, such as the TransactionEvent from the lookup and
            // publish methods, are dispatched to these handlers.
            AddHandler<RequestContinueEvent>(ProcessRequestContinue);
            AddHandler<TransactionEvent>(ProcessTransaction);

            ComponentRegistry.Instance.Register(this);
            // Binding comes last, so the adapter only sees the node once its fields, handlers and
            // registry entry are set up.
            Adapter.Bind(this, BindAction.Bind);
        }
        /// <summary>
        /// Tag is used over Address when it is set; for example, a node tagged client prints as
        /// MyNode(client).
        /// </summary>
        public override string ToString() => $"{GetType().Name}({Tag ?? (object)Address})";

        protected void TraceIO(Message message, Boolean sending, String tag)
        {
            // NetworkStatusMessage traffic (pings and lookups) is left out of the IO trace; the @
            // marks messages that carry authentication data, and the arrow points left for
            // sending.
            if (ShowIO && message is not NetworkStatusMessage)
            {
                Log.Create(LogSeverity.Information)
                    .WithHeader("[{0,-30}] {1}: {2} {3} {4}", this, tag, sending ? "<====" : "====>", message.AuthenticationData == null ? " " : "@", $"[{message}]:")
                    .WithFormattedData(message)
                    .Submit();
            }
        }

        /// <summary>
        /// The request goes to the adapter's own local address rather than to ServiceAddress, since
        /// no service is known before the lookup; its timestamp later keys the waiter that receives
        /// the reply.
        /// </summary>
        protected virtual NetworkStatusMessage CreateServiceLookupRequest(
            String servicename,
            Int32 depth = 1)
        {
            servicename = servicename ?? throw new ArgumentNullException(nameof(servicename));
            var message = new NetworkStatusMessage();
            message.Timestamp = UniqueTimeSource.GetUniqueTime();
            message.Recipient = Adapter.LocalAddress;
            message.Sender = Address;
            message.WithContent(NetworkMessageFactory.CreateServiceLookup(servicename, depth));

            return message;
        }

        /// <summary>
        /// Same shape as the lookup request; revoke is passed through to the publication content
        /// built by the factory.
        /// </summary>
        protected virtual NetworkStatusMessage CreateServicePublishRequest(
            string servicename, 
            bool revoke = false)
        {
            NetworkStatusMessage message = new NetworkStatusMessage();
            message.Sender = Address;
            message.Recipient = Adapter.LocalAddress;
            message.Timestamp = UniqueTimeSource.GetUniqueTime();
            message.WithContent(NetworkMessageFactory.CreateServicePublication(Adapter, this, servicename, revoke));
            return message;
        }

        /// <summary>
        /// Replays each queued message through the same pipeline as INetworkNode.Transact, without
        /// its IO trace, and hands each reply straight to the adapter. Adapter.Dispatch is used
        /// instead of Send because TransactInternal has already run OnMessageBeforeToNetwork on
        /// each reply, so Send would trace it twice.
        /// </summary>
        private void ProcessRequestContinue(RequestContinueEvent e)
        {
            foreach (var message in e.Messages)
            {
                foreach (var result in TransactInternal(message))
                {
                    Adapter.Dispatch(result, null);
                }
            }
        }

        /// <summary>
        /// Bridges a queued TransactionEvent to SendRequest. The callback runs when the response
        /// waiter completes: it copies the response into the event's result unless the event
        /// already holds an error, then completes the event so the awaiting caller resumes.
        /// </summary>
        private void ProcessTransaction(TransactionEvent e)
        {
            SendRequest(e.Parameters, er =>
            {
                Exception error;

                if ((error = e.Error) == null)
                {
                    e.Result = er.Result;
                }

                e.Complete(error);
            });
        }

        /// <summary>
        /// Carries the request message as its parameter and the response message as its result.
        /// </summary>
        protected class TransactionEvent : WaitableEventTaskBase<Message, Message>
        {
            public TransactionEvent(Message parameters) : base(parameters)
            {

            }
        }

        /// <summary>
        /// Unlike ServiceLookupAsync, this gathers endpoints from every resolver element without
        /// looking at status codes, and leaves ServiceAddress and adapter bindings unchanged; a
        /// failed resolver status does not raise an exception here.
        /// </summary>
        public async Task<ServiceLookupResult> ServiceLookup(
            ServiceLookupParameters p)
        {
            var request = CreateServiceLookupRequest(p.ServiceName, p.Depth);
            var message = await QueueEvent(new TransactionEvent(request)).Task;
            var response = message as NetworkStatusMessage ?? throw new ApplicationException($"E5059-12: unexpected [{message}].");
            var result = new ServiceLookupResult();
            result.ServiceName = p.ServiceName;
            result.Endpoints = GetServiceEndpoints(response);
            return result;
        }
        public async Task<NetworkAddress> ServiceLookupAsync(String servicename)
        {
            var request = CreateServiceLookupRequest(servicename);
            var message = await QueueEvent(new TransactionEvent(request)).Task;
            var response = message as NetworkStatusMessage ?? throw new ApplicationException($"E5059-12: unexpected [{message}].");

            // The reply must hold exactly one content element, the resolver element for this name;
            // zero or two elements fail the check with an ApplicationException.
            Check("Contents", response.Contents != null && 1 == response.Contents.Count);
            var element = response.Contents[0] as ServiceResolverElement;
            Check("Element", element != null);

            if (element.StatusCode != ServiceResolverStatusCode.Successful)
            {
                Exception message2 = new ServiceLookupException($"E5122-11: service {Common.StringExtensions.Quote(servicename)} resolution failed.");
                // ParseSummaryErrorMessage folds the element's error text into the exception
                // before it is thrown.
                throw message2.ParseSummaryErrorMessage(element.ErrorMessage);
            }

            if (element.Endpoints == null || !element.Endpoints.Any())
            {
                throw new ServiceLookupException($"E5061-15: service {Common.StringExtensions.Quote(servicename)} endpoint unavailable.");
            }

            // With several endpoints, the first is chosen; for example, three endpoints log found
            // 3 endpoint(s), and the first one is bound and used.
            var sep = element.Endpoints?.FirstOrDefault();

            Check("SEP", sep != null);

            Trace(ShowServiceRegistration, LogSeverity.Information, $"M4029-09: found {element.Endpoints?.Count} endpoint(s), using {sep.ServiceAddress}.");
            // Binding the endpoint to the adapter and storing its address makes it the default
            // target for later TransactMessage, TransactStream and ServicePing calls.
            Adapter.Bind(sep, BindAction.Bind);
            ServiceAddress = sep.ServiceAddress;

            Trace(Verbose, $"M5061-12: using service {ServiceAddress}.");

            return ServiceAddress;
        }

        public async Task ServicePublishAsync(
            String servicename,
            bool revoke = false)
        {
            var request = CreateServicePublishRequest(servicename, revoke);
            var message = await QueueEvent(new TransactionEvent(request)).Task;	
            // Any reply other than a NetworkStatusMessage throws here.
            var response = ReceiveNetworkStatus(message);
            Check("Contents", response.Contents != null && 1 == response.Contents.Count);
            var element = response.Contents[0] as ServiceResolverElement;
            Check("Element", element != null);
            if (element.StatusCode != ServiceResolverStatusCode.Successful)
            {
                Exception message2 = new ServicePublicationException($"E5170-07: service {Common.StringExtensions.Quote(servicename)} publication failed ({element.StatusCode}).");
                message2 = message2.ParseSummaryErrorMessage(element.ErrorMessage);
                throw message2;
            }
            
            // Subclasses learn of a successful publication through this hook; it is not called on
            // failure.
            OnServicePublished(element);
        }
        public void ServicePublish(String servicename)
        {
            // Blocks the calling thread; a failure surfaces wrapped in an AggregateException, as
            // Task.Wait does.
            ServicePublishAsync(servicename, false).Wait();
        }


        /// <summary>
        /// Blocking round trip to ServiceAddress. The waiter is added to Waiters before sending so
        /// that a fast reply is still matched, and then the call waits up to the default five
        /// seconds.
        /// </summary>
        public void ServicePing(String usertext = null)
        {
            Check("ServiceAddress", ServiceAddress != null);
            var message = NetworkMessageFactory.CreateNetworkStatusRequest(this, ServiceAddress);
            message.Timestamp = UniqueTimeSource.GetUniqueTime();
            message.UserText = usertext;
            var wait = new ResponseWaiter<NetworkStatusMessage>(message.Timestamp);

            lock (Waiters) Waiters.Add(wait);
            Send(message);
            // The Wait result is ignored; a timeout leaves Response null, and the next check turns
            // that into an exception.
            wait.Wait();

            var response = wait.Response;
            Check("Response", response != null);
            // ReplyToPing copies UserText back, so a matching text confirms that the reply belongs
            // to this ping.
            Check("UserText", response.UserText == usertext);
        }

        /// <summary>
        /// Sender, recipient and timestamp set by the caller are kept, and only missing ones are
        /// filled in, with the recipient defaulting to ServiceAddress. The waiter is registered
        /// before sending so that the reply cannot arrive unmatched.
        /// </summary>
        public async Task<Message> TransactMessage(Message request)
        {
            Check("IsRequest", request.IsRequest);
            request.Sender = request.Sender ?? Address;
            request.Recipient = request.Recipient ?? ServiceAddress;
            request.Timestamp = default(DateTime) == request.Timestamp ? TimestampFactory.GetNextTimestamp() : request.Timestamp;
            ResponseWaitEvent waiter = RegisterResponseWaiter(request);
            Send(request);
            Message response = await waiter.Task;
            return response;
        }

        public async Task<Stream> TransactStream(
            Stream input,
            NetworkAddress serviceaddress = null,
            CancellationToken cts = default,
            Byte[] authdata = null,
            long? session = null)
        {
            serviceaddress = serviceaddress ?? ServiceAddress;
            Check("ServiceAddress", serviceaddress != null);

            // The request is sent before its body is written: the input is streamed into
            // request.Body after Send and then flushed, and the response is awaited only once the
            // whole input has been copied.
            RelayMessage request = new RelayMessage(default(RelayStream));
            request.Timestamp = UniqueTimeSource.GetUniqueTime();
            request.Recipient = serviceaddress;
            request.Sender = Address;
            // Without a session, the request uses session 0; authdata travels as the relay setup's
            // access token.
            request.Session = session ?? 0;
            request.Setup = new RelaySetupData { AccessToken = authdata };

            ResponseWaitEvent waiter = RegisterResponseWaiter(request);

            Send(request);

            await new CopyStreamAsync(input, request.Body).Run(cts);
            request.Body.Flush();

            Message received = await waiter.Task;
            var servicestatus = received as ServiceStatusMessage;

            // A service status reply means the service reported an error; its text is parsed into
            // the thrown exception.
            if (servicestatus != null)
            {
                Exception message = new ApplicationException($"E5124-08: CUBE network service status error:");
                message = message.ParseSummaryErrorMessage(servicestatus.ErrorMessage);
                throw message;
            }

            var transmissionstatus = received as TransmissionStatusMessage;

            // A transmission status reply always ends in TransmissionErrorException;
            // OnTransmissionStatus only decides whether a warning is logged first.
            if (transmissionstatus != null)
            {
                if (!OnTransmissionStatus(transmissionstatus))
                {
                    // Issue warning or error to the log for visibility:
                    Warning(ShowUnprocessed, $"R5169-02: CUBE network transmission error [{transmissionstatus}]");
                }

                throw new TransmissionErrorException(transmissionstatus.StatusCode, "R5169-02: CUBE network stream transaction failed.");
            }

            Check($"E5059-14: unexpected message [{received}]", received is RelayMessage);
            RelayMessage response = (RelayMessage)received;
            Check("Response", response != null);
            Check("Body", response.Body != null);

            // The reply body is copied fully into memory and rewound to position 0 so the caller
            // reads it from the start.
            MemoryStream output = new MemoryStream();
            await new CopyStreamAsync(response.Body, output).Run(cts);
            output.Position = 0;

            return output;
        }

        private NetworkStatusMessage ReceiveNetworkStatus(Message message) =>
            (message as NetworkStatusMessage) ?? throw new ApplicationException($"E5059-12: unexpected [{message}].");



        /// <summary>
        /// Unbinds first so the adapter stops delivering to this node before the node, and
        /// optionally the adapter, is torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Adapter.Bind(this, BindAction.Unbind);

            if (DisposeAdapterOnClose)
            {
                Adapter.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The adapter calls this for incoming messages. The result is lazy, so nothing is
        /// processed until the caller enumerates it.
        /// </summary>
        IEnumerable<Message> INetworkNode.Transact(Message message)
        {
            TraceIO(message, false, $"M4069-18");
            return TransactInternal(message);
        }

        /// <summary>
        /// Wraps OnTransact so that every yielded reply is traced as inline output and, under debug
        /// checks, must carry this node's Address as sender.
        /// </summary>
        protected IEnumerable<Message> TransactInternal(Message message)
        {
            foreach (Message result in OnTransact(message))
            {
                OnMessageBeforeToNetwork(result, true);
                DebugVerifier.Assert(result.Sender == this.Address, $"E4075-06: invalid sender address.");
                yield return result;
            }
        }

        /// <summary>
        /// Blocking waiters used by ServicePing; OnResponseReceived tries them only when no
        /// _waitmap entry claims the response.
        /// </summary>
        private List<ResponseWaiter> Waiters { get; } = new List<ResponseWaiter>();

        /// <summary>
        /// Removes the first waiter whose TryMatch accepts the message and returns false when none
        /// matches; the lock guards against ServicePing adding waiters from another thread.
        /// </summary>
        private bool MatchWaiter(Message message)
        {
            lock (Waiters)
            {
                var waiter = Waiters.FirstOrDefault(w => w.Match(message));
                return waiter != null && Waiters.Remove(waiter);
            }
        }

        /// <summary>
        /// Assigns a timestamp when the message has none, because the response is later matched by
        /// that value. With no callback, the waiter is marked NoCallback, and OnResponseReceived
        /// then reports the response as not processed.
        /// </summary>
        protected ResponseWaitEvent SendRequest(Message message, Action<ResponseWaitEvent> callback = null)
        {
            EnsureIsProcessing();
            message.Timestamp = default(DateTime) == message.Timestamp ? TimestampFactory.GetNextTimestamp() : message.Timestamp;

            // Order is important to ensure no events are lost:
            var waiter = RegisterResponseWaiter(message);

            if (callback != null)
            {
                waiter.OnComplete += (sender, args) => callback(waiter);
            }
            else
            {
                waiter.NoCallback = true;
            }

            // Sending only after registration means that a response which comes back before this
            // method returns still finds its waiter in _waitmap instead of being logged as
            // unmatched.
            Send(message);

            return waiter;
        }

        /// <summary>
        /// Task-based waiters keyed by the request's timestamp; each response finds its entry
        /// through RequestTimestamp and removes it.
        /// </summary>
        private Dictionary<DateTime, ResponseWaitEvent> _waitmap = new Dictionary<DateTime, ResponseWaitEvent>();

        // map original message timestamp to a waiter:
        private ResponseWaitEvent RegisterResponseWaiter(Message request)
        {
            ResponseWaitEvent waiter;
            var timestamp = request.Timestamp;
            DebugVerifier.Assert(request.IsRequest, $"R5121-21: request required.");
            DebugVerifier.Assert(default(DateTime) != request.Timestamp, $"R5121-22: timestamp required.");

            lock (_waitmap)
            {
                // If a waiter is already registered for this timestamp, it is returned as is and
                // keeps its original request; for example, two requests with the same timestamp
                // share one waiter, and the first response completes it for both.
                if (!_waitmap.TryGetValue(timestamp, out waiter))
                {
                    waiter = new ResponseWaitEvent(request);
                    _waitmap[request.Timestamp] = waiter;
                }
            }

            return waiter;
        }

        /// <summary>
        /// Request and Response are aliases for the base parameters and result; NoCallback marks
        /// waiters created without a callback.
        /// </summary>
        protected class ResponseWaitEvent : WaitableEventTaskBase<Message, Message>
        {
            public Message Request => Parameters;
            public Message Response => Result;
            public bool NoCallback;
            public ResponseWaitEvent(Message request) : base(request)
            {

            }
        }
        /// <summary>
        /// Blocking counterpart to ResponseWaitEvent: Match may run on the receiving thread while
        /// Wait blocks the sending one.
        /// </summary>
        private abstract class ResponseWaiter
        {
            public bool WasCompleted { get; private set; }

            protected abstract bool TryMatch(Message message);

            public ResponseWaiter()
            {
                // Note that the flag is net initialized until the wait is entered:
                _signal = new Lazy<ManualResetEvent>(() => new ManualResetEvent(false));
            }

            /// <summary>
            /// Once TryMatch accepts a message, WasCompleted is set, and the event is signalled
            /// only if Wait has already created it; a later Wait then returns at once from the
            /// flag.
            /// </summary>
            public bool Match(Message message)
            {
                bool result;

                if (result = TryMatch(message))
                {
                    WasCompleted = true;

                    if (_signal.IsValueCreated)
                    {
                        _signal.Value.Set();
                    }
                }

                return result;
            }

            /// <summary>
            /// Timeout is in seconds and is converted to milliseconds, so 5.0 becomes 5000; returns
            /// false on timeout.
            /// </summary>
            public bool Wait(double timeout = 5.0)
            {
                bool result = WasCompleted ? true : (_signal.Value.WaitOne((int)(1000.0 * timeout)));
                return result;
            }


            private readonly Lazy<ManualResetEvent> _signal;
        }

        private class ResponseWaiter<T> : ResponseWaiter where T: Message
        {
            public T Response { get; private set; }
            private DateTime Timestamp { get; }

            /// <summary>
            /// Accepts a message whose RequestTimestamp equals the pinged request's timestamp and
            /// whose type is T; because the result is Response != null, a waiter that has matched
            /// once keeps matching.
            /// </summary>
            protected override bool TryMatch(Message message)
            {
                if (Timestamp == message.RequestTimestamp && (message as T) is T response)
                {
                    Response = response;
                }

                return Response != null;
            }

            public ResponseWaiter(DateTime timestamp) : base()
            {
                Timestamp = timestamp;
            }
        }

        /// <summary>
        /// This is an iterator: EnsureNotProcessing and the handlers run only when the result is
        /// enumerated.
        /// </summary>
        protected virtual IEnumerable<Message> OnTransact(Message message)
        {
            bool processed = false;
            // A message counts as a request when it has no RequestTimestamp, since replies carry
            // the timestamp of the request they answer (see OnServiceStatusRequest).
            var isrequest = message.RequestTimestamp == default(DateTime);

            // Make sure that no request flights are present  (i.e. not awaited responses):
            EnsureNotProcessing();
            // If outgoing message waiter is present, notify it:
            if (message.IsResponse)
            {
                processed = OnResponseReceived(message);
            }
            else
            {
                processed = OnRequestReceived(message);
            }

            // Built-in handling applies only to requests that nothing else processed: status
            // requests get ping replies, and service status requests get OnServiceStatusRequest.
            // Both count as processed even when no reply is yielded.
            if (!processed & isrequest)
            {
                // Check if predefined system processes can consume this message:
                if (message is NetworkStatusMessage nstatus)
                {
                    if (IsPingServerEnabled)
                    {
                        yield return ReplyToPing(nstatus);
                    }

                    processed = true;
                }
                else if (message is ServiceStatusMessage ssmq)
                {
                    // See if it is a default implementation, i.e. we are a registered service node:
                    if (OnServiceStatusRequest(ssmq) is Message ssmr)
                    {
                        yield return ssmr;
                    }

                    processed = true;
                }
            }

            // Anything still unprocessed, including responses no waiter claimed and NoCallback
            // responses, is logged with its debug dump when ShowUnprocessed is on.
            if (!processed)
            {
                Warning(ShowUnprocessed, $"W5062-39: incoming [{message}] was NOT used:", ObjectDebugFormatter.ToDebugString(message));
            }
        }

        /// <summary>
        /// The default reply swaps sender and recipient and sets RequestTimestamp to the request's
        /// timestamp so the requester's waiter can match it; an override that returns null sends no
        /// reply.
        /// </summary>
        protected virtual Message OnServiceStatusRequest(ServiceStatusMessage ssmq)
        {
            ServiceStatusMessage ssmr = new ServiceStatusMessage();
            ssmr.Recipient = ssmq.Sender;
            ssmr.Sender = ssmq.Recipient;
            ssmr.Timestamp = UniqueTimeSource.GetUniqueTime();
            ssmr.RequestTimestamp = ssmq.Timestamp;
            ssmr.StatusCode = ServiceStatusCode.Successful;
            return ssmr;
        }

        /// <summary>
        /// The default handles no requests; subclasses return true for requests they handle, and
        /// otherwise OnTransact tries its built-in handling.
        /// </summary>
        protected virtual Boolean OnRequestReceived(Message message)
        {
            return false;
        }
        /// <summary>
        /// The timestamp map is checked first, and its entry is removed under the lock, so each
        /// waiter completes at most once; only then are the blocking ping waiters tried. The result
        /// is false for NoCallback waiters and for unmatched responses, which OnTransact then logs.
        /// </summary>
        protected virtual bool OnResponseReceived(Message message)
        {
            bool result = false;
            ResponseWaitEvent waiter;
            var key = message.RequestTimestamp;

            lock (_waitmap)
            {
                if (_waitmap.TryGetValue(key, out waiter))
                {
                    _waitmap.Remove(key);
                }
            }

            if (waiter is not null)
            {
                waiter.Result = message;
                waiter.Complete(null);
                result = !waiter.NoCallback;
            }
            else if (MatchWaiter(message))
            {
                // A ping's reply goes to the ResponseWaiter its sender blocks on.
                result = true;
            }
            else
            {
                Warning(true, $"W5062-40: incoming [{message}] response was not matched by a waiter.");
            }

            return result;
        }
        protected virtual void OnServicePublished(ServiceResolverElement element) { }
        /// <summary>
        /// Called on both paths: inline for replies yielded from TransactInternal, not inline for
        /// Send; the default only traces, with a different tag for each path.
        /// </summary>
        protected virtual void OnMessageBeforeToNetwork(Message message, bool inline)
        {
            TraceIO(message, true, inline ? $"M4069-19" :  $"M4069-17");
        }

        /// <summary>
        /// Returning false makes TransactStream log the transmission status as a warning before it
        /// throws.
        /// </summary>
        protected virtual bool OnTransmissionStatus(TransmissionStatusMessage transmissionstatus) { return false; }

        protected void Send(Message message)
        {
            OnMessageBeforeToNetwork(message, false);
            Adapter.Dispatch(message, null);
        }

        /// <summary>
        /// Throws an ApplicationException naming the node and the notice, for example failed CHECK:
        /// ServiceAddress.
        /// </summary>
        private void Check(string notice, bool condition)
        {
            if (!condition)
            {
                throw new ApplicationException($"E4029-08: [{this}] failed CHECK: {notice}");
            }
        }

        /// <summary>
        /// Echoes UserText so that ServicePing on the requesting node can confirm its reply.
        /// </summary>
        private NetworkStatusMessage ReplyToPing(NetworkStatusMessage request)
        {
            var response = NetworkMessageFactory.CreateNetworkStatusResponse(this, request);
            response.UserText = request.UserText;
            return response;
        }

        /// <summary>
        /// Gathers endpoints from every resolver element in the reply, skipping other content and
        /// elements without endpoints; a reply with no contents yields an empty list.
        /// </summary>
        private List<ServiceEndpointDescriptor> GetServiceEndpoints(NetworkStatusMessage response)
        {
            List<ServiceEndpointDescriptor> result = new List<ServiceEndpointDescriptor>();

            var elements = (response.Contents as IEnumerable<object>);

            if (elements is not null)
            {
                foreach (var element in elements.OfType<ServiceResolverElement>())
                {
                    var seps = element.Endpoints;

                    if (seps is not null)
                    {
                        result.AddRange(seps);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Batch of messages that ProcessRequestContinue runs through the incoming pipeline when
        /// the event is handled.
        /// </summary>
        protected class RequestContinueEvent : EventBase
        {
            public IEnumerable<Message> Messages { get; }
            public RequestContinueEvent(IEnumerable<Message> messages) { Messages = messages; }
        }
        protected class CloseEvent : WaitableEvent
        {
            public CloseEvent() : base() { }
        }
    }
}
