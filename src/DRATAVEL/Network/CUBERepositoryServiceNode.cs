/*
 * Answers incoming relay requests on a network node. Each request first gets a call context: an
 * authorization ticket built from the authentication session, or an anonymous ticket when no
 * session is found, paired with the server's dispatcher. The request body is then deserialized
 * into arguments and either invoked on a directly resolved delegate or handed to the dispatcher,
 * and the result is serialized into a response. Any exception on that path is logged and turned
 * into an error-indication response instead.
 */
using System;
using Common;
using BRIVOTEC.Components;
using BRIVOTEC.Components.Security;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Network.Relay;
using DRATAVEL.Security;
using DRATAVEL.Serialization;
using Serialization.S4450;

namespace DRATAVEL.Network
{
    using Relay;

    internal class CUBERepositoryServiceNode : AuthenticatedService
    {
        #region Private properties

        /// <summary>
        /// Request decoding, result encoding and error encoding all go through this one shared
        /// instance, so replies use the same format as requests.
        /// </summary>
        private ICUBEBinarySerializer Serializer => CUBE4450Serializer.Instance;

        /// <summary>
        /// Reference to parent CUBE5122Server instance.
        /// </summary>
        private CUBE5122Server Server { get; }

        #endregion

        #region Construction and initialization

        public CUBERepositoryServiceNode(CUBE5122Server server, INetworkAdapter adapter)
            : base(adapter, null)
        {
            // EstablishCallContext reads Server.Dispatcher for every request, so a null server
            // would make every request fail there.
            Server = server;
        }

        #endregion

        #region Implementation of NetworkNode abstraction

        /// <summary>
        /// Every exception from building the context, deserializing, dispatching or sending is
        /// caught here. The caller then receives the outcome of sending an error indication instead
        /// of the exception.
        /// </summary>
        protected override bool OnRelayRequestReceived(RelayMessage request)
        {
            try
            {
                IFunctionCallContext fcc = EstablishCallContext(request);                   // Acquires authentication session based on request and starts FunctionCallContext.
                RelayMessage response = RelayMessage.CreateResponse(request);               // Create/initialize response based on request.
                response.Timestamp = UniqueTimeSource.GetUniqueTime();                      // Ensure that response has newer timestamp than request.
                return ProcessAPIRequest(fcc, request, response);                           // Process incoming API request ...
            }
            catch (Exception x)
            {
                // The warning is logged before the reply is attempted, so the failure is recorded
                // even if delivering the error message fails as well.
                Warning(true, $"{nameof(W5123)}-10: CUBE request processing error: {x.Message}", x);
                return SendErrorIndication(request, x);
            }
        }

        private bool ProcessAPIRequest(IFunctionCallContext fcc, RelayMessage request, RelayMessage response)
        {
            bool final = false;
            object argument = Serializer.DeserializeFromStream<object>(request.Body);                          // Request is structured as single serialized function argument ...
            Trace(true, LogSeverity.Network, $"{nameof(M5123)}-09: ====> [{argument}] ...");

            // A body holding object[] {a, b} becomes the two arguments a and b, while a single
            // value x becomes {x}. The dispatcher fallback below still receives the original,
            // unwrapped value.
            object[] arguments = argument is object[] ? (object[])argument : new[] { argument };
            (object instance, Delegate method) delegateCall = 
                    CUBERequestDispatcher.FindDelegate(fcc, arguments);

            object result = null;
            // A null instance from FindDelegate means there is no direct target, so the returned
            // method is ignored and the dispatcher handles the request.
            if (delegateCall.instance != null)                                                             // Direct delegate call ...
                result = delegateCall.method.DynamicInvoke(delegateCall.instance, arguments);
            else
                result = CUBERequestDispatcher.Dispatch(fcc, argument);                                     // Unpack and dispatch request ...

            Trace(true, LogSeverity.Network, $"{nameof(M5123)}-09: <==== [{result}] ...");

            Send(response);
            Serializer.SerializeToStream(response.Body, result);
            response.Body.Flush();

            return final;
        }

        #endregion

        #region Authentication

        private IFunctionCallContext EstablishCallContext(RelayMessage request)
        {
            Trace(true, $"{nameof(R5123)}-15: @{nameof(EstablishCallContext)}!");
            // A null session is not an error here; the request then proceeds with an anonymous
            // ticket.
            AuthenticationSession session = SAM.AcquireSession(request.Recipient, request.Sender, true);
            IAuthorizationTicket ticket;
            if (session != null)
            {
                Trace(true, $"{nameof(R5123)}-15: session [{session}]");
                ticket = CreateTicket(session);
            }
            else
            {
                Trace(true, $"{nameof(R5123)}-15: session unavailable -> anonymous");
                ticket = CreateAnonymousTicket();
            }

            // A fresh context is created for each request, so tickets are never shared between
            // calls.
            IFunctionCallContext fcc = new CUBE5122CallContext(Server.Dispatcher, ticket) { };
            return fcc;
        }

        private IAuthorizationTicket CreateAnonymousTicket()
        {
            return new AuthorizationTicket() { UserName = "anonymous" };
        }

        private IAuthorizationTicket CreateTicket(AuthenticationSession session)
        {
            Trace(true, LogSeverity.Trace, $"R5123-16: ticket for authentication session:", session.ToDebugString());
            throw new NotImplementedException($"R5123-16: TODO: CreateTicket for session!");
        }

        #endregion

        #region Auxiliary methods

        /// <summary>
        /// Returns true only when the error response was sent. A failure while building or sending
        /// it is logged and reported as false rather than rethrown, because this already runs
        /// inside an exception handler.
        /// </summary>
        private bool SendErrorIndication(RelayMessage request, Exception error)
        {
            bool result;

            try
            {
                ErrorIndication errorIndication = new ErrorIndication() { ErrorMessage = error.ToSummaryString() };
                RelayMessage response = RelayMessage.CreateResponse(request);
                // As in the normal path, a new unique timestamp keeps the reply newer than the
                // request.
                response.Timestamp = UniqueTimeSource.GetUniqueTime();

                Serializer.SerializeToStream(response.Body, errorIndication);
                response.Body.Flush();

                Send(response);
                result = true;
            }
            catch (Exception x)
            {
                Warning(true, $"{nameof(W5123)}-11: failed to deliver error message:", x);
                result = false;
            }

            return result;
        }

        #endregion
    }
}
