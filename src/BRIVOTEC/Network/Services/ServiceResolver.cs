/*
 * Handles service-resolver traffic for one network adapter and keeps a catalog of service names,
 * service addresses and adapter bindings. Transact sorts incoming messages: requests go through an
 * access check and are split into one ElementContext per ServiceResolverElement, and these are
 * queued to the handlers registered in the constructor. Publication, revocation and lookup read or
 * write the catalog and may queue forward contexts for other resolvers. Forwarded requests wait in
 * _forwardpending under a transaction key until a matching response or status arrives. When a
 * request context reports completion it is queued again, and ProcessRequest dispatches its
 * response.
 */
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Services.Abstract;
using BRIVOTEC.Network.Services.Resolver;
using BRIVOTEC.Network.Services.Resolver.Abstract;
using BRIVOTEC.Network.Services.Resolver.Contexts;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Security.Data;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Network.Services
{
  public class ServiceResolver : NetworkServiceBase
    {
        /// <summary>
        /// Forward contexts that have been dispatched and are waiting for a reply, keyed by
        /// transaction key; ReceiveResponse and ReceiveStatus remove an entry when its reply or
        /// failure status is handled.
        /// </summary>
        private readonly Dictionary<string, ForwardContext> _forwardpending;

        public IServiceCatalog Catalog { get; }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="adapter">Network adapter.</param>
        public ServiceResolver(INetworkAdapter adapter)
          : base(adapter)
        {
            // The catalog is labelled with this service's Address so that its trace lines, which
            // print the catalog through ToString, show which resolver wrote them.
            Catalog = new ServiceCatalog(Adapter)
            {
              Label = Address
            };

            _forwardpending = new Dictionary<string, ForwardContext>();

            // Each context type gets its own handler: element contexts run the resolver actions,
            // forward contexts are sent to other resolvers, and request contexts send the final
            // response.
            AddHandler<ElementContext>(ProcessElement);
            AddHandler<ForwardContext>(ProcessForward);
            AddHandler<RequestContext>(ProcessRequest);
        }

        /// <summary>
        /// Gets or sets instance label.
        /// </summary>
        /// <value>The tag.</value>
        public string Tag { get; set; }

        /// <summary>
        /// Gets the abstract object description.
        /// </summary>
        /// <returns>Description string.</returns>
        public override string ToString()
        {
            // A null Tag yields "ServiceResolver()", because string concatenation treats null as
            // empty.
            return GetType().Name + "(" + Tag + ")";
        }

        #region DIAGNOSTICS

        /// <summary>
        /// Gets a value indicating whether verbose trace is enabled.
        /// </summary>
        /// <value>True iff enabled.</value>
        protected bool Verbose
        {
            get { return ClassTrace.IsTraceEnabled(typeof(ServiceResolver)); }
        }

        /// <summary>
        /// Gets a value indicating whether event trace is enabled.
        /// </summary>
        /// <value>True iff trace is enabled.</value>
        protected override bool ShowEvents
        {
            get { return ClassTrace.IsTraceEnabled(typeof(ServiceResolverEventsTraceFlag)); }
        }

        /// <summary>
        /// Gets a value indicating whether I/O trace is enabled.
        /// </summary>
        /// <value>True iff trace is enabled.</value>
        protected bool ShowIO
        {
            get { return ClassTrace.IsTraceEnabled(typeof(ServiceResolverIOTraceFlag)); }
        }

        /// <summary>
        /// Conditionally traces I/O activity, based on prefix and message.
        /// </summary>
        /// <param name="prefix">Direction prefix.</param>
        /// <param name="message">Message instance.</param>
        protected void TraceIO(string prefix, Message message)
        {
            if (ShowIO)
            {
                // Ticks modulo TicksPerMillisecond keeps only the part of the timestamp below one
                // millisecond, from 0 to 9999; for example 12345678 ticks prints as 5678.
                Log.Create(LogSeverity.Debug)
                  .WithHeader("[{0,-30}] {1,-5} <{2}|{3}|{4}> [{5,-30}]:", this, prefix, message.Sender.ToPrintableString(), message.Recipient.ToPrintableString(), message.Timestamp.Ticks % TimeSpan.TicksPerMillisecond, message)
                  .WithData(ObjectDebugFormatter.ToDebugString(message))
                  .Submit();
            }
        }

        #endregion

        #region REQUESTOR

        private NetworkStatusMessage CreateForwardRequest(ForwardContext context)
        {
            // The message held by the context is reused rather than copied, and its Sender is
            // overwritten with the local address, so the change is also visible through the
            // context.
            NetworkStatusMessage result = context.RequestMessage;
            result.Sender = Adapter.LocalAddress;
            return result;
        }

        #endregion
        #region SERVER

        /// <summary>
        /// Binds with network adapter to receive and process incoming service requests.
        /// </summary>
        public void Start()
        {
            Adapter.Bind(this, BindAction.Bind);
        }

        /// <summary>
        /// Synchronously process service request.
        /// </summary>
        public override IEnumerable<Message> Transact(Message message)
        {
            // The method is an iterator, so none of this body runs, and no request is processed,
            // until the caller enumerates the result; exceptions from ReceiveRequest also surface
            // only during that enumeration.
            bool sendstatus = false;

            if (message.IsRequest)
            {
                switch (message)
                {
                    // Access or argument errors thrown by ReceiveRequest are not caught here and
                    // propagate to whoever enumerates Transact.
                    case NetworkStatusMessage request:
                        ReceiveRequest(request);
                        break;
                    case TransmissionStatusMessage _:
                        // ignore, error status sent by recipient endpoint
                        break;
                    default:
                        // An unsupported request type is the only case that produces a reply from
                        // this method: a RequestUnsupported service status built after the switch.
                        Warning("W3988-10: CUBE.NET service request [" + message + "] ignored.");
                        sendstatus = true;
                        break;
                }
            }
            else
            {
                switch (message)
                {
                    // Replies to forwarded requests arrive as responses; a NetworkStatusMessage
                    // carries results, while transmission and service statuses signal that the
                    // forward failed.
                    case NetworkStatusMessage statusresponse:
                        ReceiveResponse(statusresponse);
                        break;
                    case TransmissionStatusMessage _:
                    case ServiceStatusMessage _:
                        ReceiveStatus(message);
                        break;
                    default:
                        // Unknown response types are only logged; unlike unsupported requests, no
                        // status message is returned.
                        Warning("W4034-13: service resolver ignored response [" + message + "].");
                        break;
                }
            }

            if (sendstatus)
            {
                yield return NetworkMessageFactory.CreateServiceStatusMessage(Adapter, message, ServiceStatusCode.RequestUnsupported, "M4062-12: service resolver did not support [" + message + "].");
            }
        }

        /// <summary>
        /// Creates specific element-context instances, and inserts them into event queue.
        /// </summary>
        /// <param name="request">Status message containing elements.</param>
        /// <exception cref="NotSupportedException" />
        private void ReceiveRequest(NetworkStatusMessage request)
        {
            List<ServiceResolverElement> argslist = new List<ServiceResolverElement>();

            // Tracing happens before the access check so that denied requests still appear in the
            // I/O trace.
            TraceIO("M5067-03: sr-Q>", request);

            // The access check runs before any argument conversion, so for a remote sender a
            // content item that is not a ServiceResolverElement is reported as access denied
            // rather than by the NotSupportedException below.
            AccessCheck(request);

            // Validate and convert the arguments.

            foreach (object arg in request.Contents ?? Enumerable.Empty<object>())
            {
                // A null content item matches no type pattern and falls into the default case, so
                // it aborts the whole request with NotSupportedException; the access check, by
                // contrast, skips null items.
                switch (arg)
                {
                    case ServiceResolverElement element:
                        argslist.Add(element);
                        break;
                    default:
                        throw new NotSupportedException("E4028-15: service resolver argument [" + arg + "] was not accepted.");
                }
            }

            // Each accepted element is wrapped in its own ElementContext under a single
            // RequestContext, which carries the response for the whole request.
            RequestContext rcontext = new RequestContext(request, argslist.Select(e => new ElementContext(e)));
            // When the request context reports completion it is queued as an event, which routes
            // it to ProcessRequest where the response is dispatched.
            rcontext.Completed += (object sender, EventArgs args) =>
              {
                  QueueEvent(sender);
              };

            // Elements are queued one by one and handled by ProcessElement; with no elements there
            // is nothing to wait for, so the request is completed here with no error.
            if (rcontext.HasElements)
            {
                foreach (ElementContext econtext in rcontext.Elements)
                {
                    QueueEvent(econtext);
                }
            }
            else
            {
                rcontext.SetComplete(null);
            }
        }

        /// <summary>
        /// Handles transaction responses.
        /// </summary>
        /// <param name="response">Response message.</param>
        private void ReceiveResponse(NetworkStatusMessage response)
        {
            TraceIO("M5067-03: sr-R>", response);

            // The key is derived from the reply itself, so a reply is matched only when this key
            // equals the TransactionKey under which the forward context was registered.
            string key = DeriveTransactionKey(response);
            if (_forwardpending.TryGetValue(key, out ForwardContext context))
            {
                // The response is applied before the entry is cleared, so the context receives the
                // result while it is still registered.
                context.ApplyResponse(response);
                ClearForwardRequest(context);
            }
            else
            {
                // Unmatched responses, for example ones whose forward was already answered or
                // never registered, are logged and dropped.
                Warning(true, "W4851-12: response message unmatched.");
            }
        }

        /// <summary>
        /// Derives the transaction key from recipient and request timestamp.
        /// </summary>
        /// <param name="response">Response message.</param>
        /// <returns>Transaction key.</returns>
        private string DeriveTransactionKey(Message response)
        {
            // Combines the recipient's string form with the ticks of the originating request's
            // timestamp; for a recipient printing as "N1" and request ticks 500, the key is
            // "N1:500".
            return response.Recipient + ":" + response.RequestTimestamp.Ticks;
        }

        /// <summary>
        /// Handles transmission-status (possibly delayed) and service-status (immediate) statuses.
        /// </summary>
        /// <param name="message">Message instance.</param>
        private void ReceiveStatus(Message message)
        {
            TraceIO("E5098-08: sr-R#", message);

            string key = DeriveTransactionKey(message);

            // Both delayed transmission failures and immediate service rejections fail the pending
            // forward; the status code travels inside the exception given to the context.
            if (_forwardpending.TryGetValue(key, out ForwardContext context))
            {
                Exception ex;

                switch (message)
                {
                    case TransmissionStatusMessage transmissionstatus:
                        ex = new TransmissionErrorException(transmissionstatus.StatusCode, "E5098-08: service resolver request failed.");
                        break;
                    case ServiceStatusMessage servicestatus:
                        ex = new ServiceStatusException(servicestatus.StatusCode, "E5198-15: service resolver request rejected.");
                        break;
                    default:
                        ex = new ApplicationException("E5198-16: service resolver error response.");
                        break;
                }

                // The context is marked failed first and only then removed from the pending table.
                context.SetFailed(ex);
                ClearForwardRequest(context);
            }
            else
            {
                Warning(true, "W5098-07: transmission status message unmatched.");
            }
        }

        /// <summary>
        /// Processes the request context after all elements are processed.
        /// </summary>
        /// <param name="context">Request context.</param>
        private void ProcessRequest(RequestContext context)
        {
            try
            {
                // A response is dispatched only if the context reports completion; dispatch errors
                // are logged and not rethrown, so one failed response does not affect other queued
                // events.
                if (context.IsCompleted)
                {
                    TraceIO("M5067-03: <R-sr", context.Response);
                    Adapter.Dispatch(context.Response, null);
                }
            }
            catch (Exception ex)
            {
                Warning("W4034-12: response generation error:", ex);
            }
        }

        /// <summary>
        /// Processes an individual context object within a request status message.
        /// </summary>
        /// <param name="context">Element context.</param>
        private void ProcessElement(ElementContext context)
        {
            try
            {
                // Any exception, including service-name validation failures thrown by the catalog
                // or an unsupported action, is caught below and completes this element with that
                // exception instead of leaving it pending.
                switch (context.Request.Action)
                {
                    case ServiceResolverAction.Publication:
                        Publication(context);
                        break;
                    case ServiceResolverAction.Revoke:
                        Revocation(context);
                        break;
                    case ServiceResolverAction.Lookup:
                        Lookup(context);
                        break;
                    default:
                        throw new NotSupportedException("E2028-16: service resolver action [" + context.Request.Action + "] was not supported.");
                }
            }
            catch (Exception ex)
            {
                Warning(true, "W4047-11: service resolver element [" + context + "] failed [" + ex.GetType().Name + "]:\n" + ex.ToSummaryString(), ex);
                context.SetComplete(ex);
            }
        }

        /// <summary>
        /// Forwards a request message to another service resolver instance.
        /// </summary>
        /// <param name="context">Forward context.</param>
        private void ProcessForward(ForwardContext context)
        {
            try
            {
                // The request is registered before dispatch so that the pending entry already
                // exists when the matching reply is handled.
                NetworkStatusMessage statusmessage = CreateForwardRequest(context);

                RegisterForwardRequest(context);
                Adapter.Dispatch(statusmessage, null);
            }
            catch (Exception ex)
            {
                // A failure while building or sending completes the forward context with the
                // exception.
                context.SetComplete(ex);
            }
        }

        /// <summary>
        /// Registers a forward request for response callback.
        /// </summary>
        /// <param name="context">Forward context.</param>
        private void RegisterForwardRequest(ForwardContext context)
        {
            // The indexer overwrites any existing entry with the same key instead of throwing, as
            // Add would.
            _forwardpending[context.TransactionKey] = context;
        }

        /// <summary>
        /// Clears a pending forward request.
        /// </summary>
        /// <param name="context">Forward context.</param>
        private void ClearForwardRequest(ForwardContext context)
        {
            _forwardpending.Remove(context.TransactionKey);
        }

        /// <summary>
        /// Performs an access check based on sender's certificate.
        /// </summary>
        /// <param name="request">Request message.</param>
        private void AccessCheck(NetworkStatusMessage request)
        {
            List<Exception> error = new List<Exception>();
            HashSet<ServiceResolverAction> grants = new HashSet<ServiceResolverAction>();

            NetworkAddress sender = request.Sender;
            // Senders with a local address and senders sharing this adapter's public key
            // identifier skip the certificate and permission checks entirely.
            if (Adapter.IsLocalAddress(sender))
            {
                // allow messages from localhost with implicit trust: this protects service publication and revoke operations with or without TLS connection security.
            }
            else if (sender.PublicKey.KeyIdentifier == Adapter.LocalAddress.PublicKey.KeyIdentifier)
            {
                // allow callbacks from same process as service override: without this protection, it would be possible for a client running as a non-authenticated user to use service publication against the services running in the service host process.
            }
            else
            {
                // Validate actions agains group membership list 

                CubeNetCertificate sendercert = sender.Certificate;
                // A remote sender without a certificate is rejected at once with
                // ArgumentException, before any element is examined.
                if (sendercert == null)
                {
                    throw new ArgumentException("E5198-10: sender " + request.Sender + " certificate required.");
                }

                // Every element is checked and every denial is collected, so a single
                // NetworkAccessException reports all refused actions at once.
                foreach (object arg in request.Contents ?? Enumerable.Empty<object>())
                {
                    switch (arg)
                    {
                        case ServiceResolverElement element:
                            if (AccessActionCheck(sendercert, element.Action))
                            {
                                grants.Add(element.Action);
                            }
                            else
                            {
                                error.Add(new ApplicationException("E5198-14: service dispatcher " + element.Action + " access not granted."));
                            }
                            break;
                        case null:
                            break;
                        default:
                            error.Add(new ArgumentException("E5198-09: element " + arg.GetType().Name.SQLIDQuote() + " was not supported."));
                            break;
                    }
                }
            }

            // Even one collected error denies the whole request; for example a remote request with
            // one allowed Lookup and one refused Publication is rejected as a whole.
            if (error.Any())
            {
                Exception ex = new NetworkAccessException("E5198-04: service dispatcher access denied.", error);
                Warning(true, "E5198-04: service dispatcher sender " + sender.ToPrintableString() + " access denied:", ex);
                throw ex;
            }
            else
            {
                Trace(Verbose, LogSeverity.Information, "R5198-07: service dispatcher access granted to " + sender.ToPrintableString() + ".");
            }
        }

        /// <summary>
        /// Gets action authorization.
        /// </summary>
        /// <param name="sendercert">Sender certificate.</param>
        /// <param name="action">Service resolver action.</param>
        /// <returns>Access approval.</returns>
        private bool AccessActionCheck(CubeNetCertificate sendercert, ServiceResolverAction action)
        {
            // Access needs any one of the listed permissions, not all of them.
            IEnumerable<string> requiredpermissions = ConvertResolverActionPermissionRequirements(action);

            bool granted = false; 

            if (requiredpermissions != null)
            {
                // Worked example: a certificate with permissions {"read"} passes Lookup on its
                // first required permission, "read", but fails Publication, whose only requirement
                // is "write".
                IReadOnlyCollection<string> usergroups = ACL.GetPermissions(sendercert);
                foreach (var permission in requiredpermissions)
                {
                    if (usergroups.Contains(permission))
                    {
                        granted = true;
                        break;
                    }
                }
            }

            return granted;
        }

        /// <summary>
        /// Converts a <see cref="ServiceResolverAction"/> into a <see cref="IEnumerable{T}"/> of the User Permissions, any of which grants access.
        /// </summary>
        /// <param name="action"> <see cref="ServiceResolverAction"/> used in the <c>switch</c> statement.</param>
        /// <returns>User group string to check for</returns>
        private static IEnumerable<string> ConvertResolverActionPermissionRequirements(ServiceResolverAction action)
        {
            // Actions not listed here yield an empty sequence, so AccessActionCheck denies them.
            switch (action)
            {
                case ServiceResolverAction.Lookup: 
                    yield return "read";
                    yield return "write";
                    break;
                case ServiceResolverAction.Publication:
                case ServiceResolverAction.Revoke:
                    yield return "write";
                    break;
            }
        }

        private void Publication(ElementContext context)
        {
            ServiceResolverElement request = context.Request;
            ServiceResolverStatusCode status = ServiceResolverStatusCode.Successful;

            // Without endpoints the catalog is not touched; the element is still completed with
            // BindingsUnavailable so the request can finish.
            if (request.Endpoints != null)
            {
                // The catalog validates the service name and throws on a missing or malformed one;
                // ProcessElement catches that exception and completes the element with it.
                CatalogResult result = Catalog.Write(request);

                // Modification flags accumulate with OR, so a later element that changes nothing
                // cannot clear an earlier change.
                context.WasModified |= result.Modified;

                // Forward if depth allows.

                if (context.Hop < request.MaximumDepth)
                {
                    // Forward entries are the catalog's adapter entries still in the Initial
                    // state; for example with Hop 0 and MaximumDepth 1 they are forwarded, while
                    // with Hop 1 nothing is forwarded.
                    foreach (var entry in result.Forwards)
                    {
                        // The comparison uses reference identity, so an entry whose address is
                        // equal to Address but is a separate instance is not skipped.
                        if (!ReferenceEquals(entry.AdapterAddress, Address))
                        {
                            // Forward contexts are queued as separate events and handled by
                            // ProcessForward; this element is completed below without waiting for
                            // them.
                            QueueEvent(new PublishForwardContext(context, entry));
                        }
                    }
                }
            }
            else
            {
                Warning(true, "W4122-01: service publication was missing endpoints.");
                status = ServiceResolverStatusCode.BindingsUnavailable;
            }

            context.Status = status;

            context.SetComplete(null);
        }

        private void Revocation(ElementContext context)
        {
            ServiceResolverElement request = context.Request;
            ServiceResolverStatusCode status = ServiceResolverStatusCode.Successful;

            // For a revocation the catalog removes each named service address and returns the
            // removed service's Initial-state adapter entries as forwards; unknown addresses are
            // ignored.
            CatalogResult result = Catalog.Write(request);

            // Forward if depth allows.

            if (context.Hop < request.MaximumDepth)
            {
                foreach (ServiceAdapterEntry entry in result.Forwards)
                {
                    if (!ReferenceEquals(entry.AdapterAddress, Address))
                    {
                        QueueEvent(new PublishForwardContext(context, entry));
                    }
                }
            }

            context.Status = status;

            context.SetComplete(null);
        }

        private void Lookup(ElementContext context)
        {
            ServiceResolverElement request = context.Request;
            ServiceResolverStatusCode status = ServiceResolverStatusCode.Successful;

            Exception error = null;
            try
            {
                // Read is a lazy iterator, so ToList forces the catalog walk inside the try; a
                // null name, for example, makes the catalog's dictionary lookup throw here, and
                // that exception is reported as InvalidServiceName.
                context.Endpoints = Catalog.Read(request.ServiceName).ToList();

                // With MaximumDepth 0 only local catalog results are returned and nothing is
                // forwarded.
                if (0 < request.MaximumDepth)
                {
                    HashSet<NetworkAddress> adapteraddresses = new HashSet<NetworkAddress>(Adapter.GetAdapterBindings(BindScope.Default).Select(e => e.AdapterAddress));

                    // Removing this service's own address both keeps the lookup from being
                    // forwarded to itself and records whether it was bound; for example bindings
                    // {own, B} leave {B} to forward to, and bindings {own} leave nothing but count
                    // as local.
                    bool haslocalbindings = adapteraddresses.Remove(Address);

                    if (adapteraddresses.Any())
                    {
                        Trace(Verbose, "R4034-14: lookup forward to " + adapteraddresses.Count() + " address(es) ...");

                        // The catalog results are already stored in the context; the forward
                        // context is queued separately with the remaining adapter addresses.
                        QueueEvent(new LookupForwardContext(context, request, adapteraddresses));
                    }
                    else if (!haslocalbindings)
                    {
                        // No bindings at all, not even this service's own, means the lookup cannot
                        // be answered beyond the local catalog, so it ends with
                        // BindingsUnavailable and a lookup exception.
                        Warning(ShowWarnings, "W4034-54: lookup addresses unavailable, NOT forwarding.", ObjectDebugFormatter.ToDebugString(request));

                        error = new ServiceLookupException("E4034-54: lookup addresses unavailable, NOT forwarding.");
                        status = ServiceResolverStatusCode.BindingsUnavailable;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception in the lookup is reported as InvalidServiceName, including ones
                // that do not come from name handling.
                status = ServiceResolverStatusCode.InvalidServiceName;
                error = ex;
            }

            context.Status = status;

            // The error from the no-bindings case is not thrown; it is passed to the context along
            // with the results already collected.
            context.SetComplete(error);
        }

        #endregion
    } // class
}
