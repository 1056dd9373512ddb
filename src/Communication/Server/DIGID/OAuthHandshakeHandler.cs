/*
 * Serves the OAuth handshake. A POST carrying a JSON HandshakeRequest is split into a session key,
 * a commitment and a challenge, which go to the session's execution target as an identity pairing
 * command. The reply is a JSON HandshakeResponse that can also carry an access token and service
 * endpoints. When no session is supplied, Process finds one from the request's cookies, so
 * SetSessionManager must already have supplied a manager. Failures after the body is parsed become
 * a 403 JSON reply; earlier failures propagate as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Parameters;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Converter;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;
using Communication.Diagnostics;
using Communication.Interfaces;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Exceptions;
using Communication.Server.DIGID.Messages;
using Security;
using Newtonsoft.Json;

namespace Communication.Server.DIGID {
    ///<summary>OAuth JS handshake handler.</summary>
    internal class OAuthHandshakeHandler:
        IWebHandlerProcessSession, IWebHandlerWithSessionSupport
    {

        /// <summary>
        /// Raw pieces of the handshake code and challenge, filled only by ExtractAuthenticationData
        /// and read by ProcessHandshakeRequest.
        /// </summary>
        private class AuthenticationData
        {
            public byte[] SessionKey;
            public byte[] Commitment;
            public byte[] Challenge;
        }

        /// <summary>
        /// Identity set as ServiceIdentity on every pairing command; the constructor rejects null.
        /// </summary>
        private readonly IPrincipalHandle _serviceidentity;
        /// <summary>
        /// Optional; when null, newly established sessions get no installer attached.
        /// </summary>
        private readonly ITargetSessionInstaller _installer;
        /// <summary>
        /// Set by SetSessionManager and passed to the cookie binder in EstablishSession.
        /// </summary>
        private IWebSessionManager _manager;

        ///<summary>Prefix path of requests served.</summary>
        public string Prefix { get; set; }
        ///<summary>JSON content MIME type.</summary>
        protected string JSON = ((ContentType)new QUASADEX.ContentTypes.Text.JsonContentType()).GetMimeType();

        ///<summary>New instance.</summary>
        public OAuthHandshakeHandler(IPrincipalHandle serviceidentity, ITargetSessionInstaller installer)
        {
            _serviceidentity = serviceidentity ?? throw new ArgumentNullException();
            _installer = installer;
        }

        ///<summary>Additional tracing information.</summary>
        protected bool Verbose
            => ClassTrace.IsTraceEnabled(typeof(OAuthHandshakeHandlerTraceFlag));
        ///<summary>Show HTML and POST parameters.</summary>
        protected bool ShowData => true;
        ///<summary>Show warnings.</summary>
        protected bool ShowWarnings => false;

        /// <summary>
        /// Submits a warning only when condition is true, so callers can gate it with a flag such
        /// as ShowWarnings.
        /// </summary>
        private void Warning(bool condition, string message, object data = null)
        {
            if (condition)
                Log.CreateWarning().WithHeader(message).WithData(data).Submit();
        }

        /// <summary>
        /// Only a manager exposing an IWebSessionManager service fills _manager; once it is set, a
        /// second call throws.
        /// </summary>
        public void SetSessionManager(ISessionManager manager)
        {
            if (_manager != null)
                throw new InvalidOperationException("E2439-10: OPENID handler attempt was made to [SetSessionManager] twice.");
            manager.TryGetService(out _manager);
        }

        /// <summary>
        /// A GET does nothing and writes no body; only a POST runs the handshake, and any other
        /// method throws HandshakeException.
        /// </summary>
        public void Process(HttpContextBase context, IWebBrowserSession session, string hpath)
        {
            var request = context.Request;
            var response = context.Response;
            HandshakeRequest hs_request = null;
            // Stays false until the body has been parsed; this decides whether the catch block
            // answers in JSON or rethrows.
            bool jsonresponse = false;

            try {
                // Obtain session from request headers.

                if (session == null)
                {
                    // With no session supplied, one is looked up from the request cookies; if none
                    // is found the method returns without writing a response.
                    if (!EstablishSession(context, out session)) return;

                    // Attach web-session user defined origins.

                    if (_installer != null)
                        session.Attach(_installer);
                }
                if (session == null)
                    throw new HandshakeException("E2439-09: OPENID handshake handler requires web-session.");

                // Process request.

                if (request.HttpMethod == "GET") { }

                else if (request.HttpMethod == "POST")
                {
                    // Ensure that request is the one we support.

                    if (!request.ContentType.StartsWith(JSON))
                        throw new HandshakeException("E2163-40: OPENID handshake handler expects JSON content.");

                        // The whole body is read and deserialized; a content type not starting
                        // with the JSON MIME type has already been rejected above.
                        using (var sr = new StreamReader(request.InputStream))
                            hs_request = JsonConvert.DeserializeObject<HandshakeRequest>(sr.ReadToEnd());
                    
                    // Set only after parsing, so a JSON syntax error or a wrong content type
                    // escapes as an exception, while errors in the handshake itself come back as
                    // JSON.
                    jsonresponse = true;
                    if (Verbose)
                        Log.CreateDebug().WithHeader("M2163-45: OAUTH ----- handshake ----->")
                            .WithData(JsonConvert.SerializeObject(hs_request, Formatting.Indented)).Submit();

                    // Exceptions from here, such as a service mismatch, reach the catch block with
                    // jsonresponse already true.
                    var hs_response = ProcessHandshakeRequest(session, hs_request);
                    response.ContentType = JSON;
                    response.Write(JsonConvert.SerializeObject(hs_response));
                }
                else
                    throw new HandshakeException("E2163-39: handshake handler does not support " + request.HttpMethod + " method.");
            }
            catch (Exception e)
            {
                Warning(ShowWarnings, "W2629-17: OPENID handshake [" + e.GetType().Name + "]:", e);
                if (jsonresponse)
                {
                    var hs_response = new HandshakeResponse();
                    // state and op are echoed so the client can match the failure to its request;
                    // both are null if the body deserialized to null.
                    hs_response.state = hs_request != null ? hs_request.state : null;
                    hs_response.message = e.Message;
                    hs_response.op = hs_request != null ? hs_request.op : null;
                    // Every handshake failure after parsing is reported as 403 with the exception
                    // message as text.
                    response.StatusCode = 403;
                    response.ContentType = "application/json; charset=utf-8";
                    response.Write(JsonConvert.SerializeObject(hs_response));
                }
                else
                {
                    // Handshake and general exceptions propagate unchanged; anything else is
                    // wrapped with the original as its inner exception.
                    if (e is HandshakeException || e is IGeneralException)
                        throw;
                    throw new ApplicationException("E2164-10: OPENID handshake server error.", e);
                }
            }
            finally { }
        }

        /// <summary>
        /// Runs the pairing command and checks the returned service name before building the
        /// response. The token and endpoint parts are added only when the request asks for them.
        /// </summary>
        private HandshakeResponse ProcessHandshakeRequest(IWebBrowserSession session, HandshakeRequest request)
        {
            // Extract and validate RAW authentication data.

            var authdata = ExtractAuthenticationData(request);

            // Create pair command.

            var pairingcmd = new IdentityPairingCommand();
            // The session key travels separately, while the commitment and the challenge travel
            // together, in that order, as the authentication data.
            pairingcmd.Action = IdentityPairingActionCode.sessionchallenge;
            pairingcmd.SessionKey = authdata.SessionKey;
            pairingcmd.AuthenticationData = new object[] { authdata.Commitment, authdata.Challenge };
            pairingcmd.ServiceIdentity = _serviceidentity;

            // Execute command on service.

            session.GetService(out IExecutionTarget target);
            // The session's execution target runs the command and supplies an
            // IdentityPairingHandshakeResult.
            target.ExecuteExtract(out IdentityPairingHandshakeResult result, pairingcmd);

            // Check resulted hosted profile identity - make sure it belongs to the service.

            var rh = result.AuthenticationHandle;
            // A missing authentication handle only logs a warning, and the service check below is
            // then skipped.
            if (rh == null)
                Warning(true, "W4667-03: authentication handle unavailable.");
            else if (!string.IsNullOrEmpty(request.service))
                if (request.service != rh.ServiceName)
                    throw new ApplicationException("W4667-04: OPENID service mismatch: expected " + rh.ServiceName.Quote() + ", got " + request.service.Quote());

            // Check resulted web-hosted identity and extract privileged one

            var hosted_id = (IPrincipalHandle)result.LocalIdentity;

            // Create response.

            var response = new HandshakeResponse();
            // The target's authentication data is returned as bytes; success is set because any
            // failure would have thrown before this point.
            response.data = (byte[])result.AuthenticationData;
            response.success = true;

            // Store preference repository handle.

            IPreferenceRepository prefrep = null;

            // Return token if want.

            if (request.wanttoken)
            {
                // The repository is looked up at most once per request and reused when both a
                // token and endpoints are wanted.
                prefrep = prefrep ?? GetPreferenceRepository(target);
                // The token is bound to the decoded session key and the hosted identity's
                // qualified name, with a fixed scope list.
                var token = prefrep.CreateAccessToken(
                    authdata.SessionKey, hosted_id.QualifiedName, new[] { "ca", "scm" });    // WITH SCOPES !!!!
                response.token = token.access_token;
                response.refreshtoken = token.refresh_token;
                response.ttl = token.expires_in;
            }

            // Return service provider locations.

            if (request.wantsepl)
            {
                prefrep = prefrep ?? GetPreferenceRepository(target);
                // Endpoints are selected by the domain of the hosted identity and by the requested
                // service name.
                response.sepl = GetServiceEndpoints(prefrep, request.service, hosted_id).ToList();
            }
            if (Verbose)
                Log.CreateDebug().WithHeader("M2163-45: OAUTH <---- handshake ------")
                    .WithData(JsonConvert.SerializeObject(response, Formatting.Indented))
                    .WithFormattedData(new { AUTH = rh?.AuthenticatedIdentity, SERVICE = rh?.ServiceIdentity,
                        LOCAL = rh?.LocalIdentity, SN = rh?.ServiceName, WSES = rh?.Session })
                    .Submit();

            return response;
        }

        /// <summary>
        /// The Base32 code decodes to the session key in its first 32 bytes, followed by the
        /// commitment. For a 48-byte decoding, the key is bytes 0 to 31 and the commitment is the
        /// remaining 16 bytes. The challenge is taken unchanged from request.data.
        /// </summary>
        private AuthenticationData ExtractAuthenticationData(HandshakeRequest request)
        {
            var authdata = new AuthenticationData();

            var totalbytes = Base32Encoding.GetBytes(request.code);
            authdata.SessionKey = totalbytes.Extract(0, 32);
            authdata.Commitment = totalbytes.Extract(
                32, totalbytes.Length - 32);
            authdata.Challenge = request.data;

            return authdata;
        }

        private IEnumerable<HandshakeServiceBinding> GetServiceEndpoints(
            IPreferenceRepository prefrep, string service, IPrincipalHandle hostedidentity)
        {
            // Locate all AT servers that the service itself is pointing to.

            var hisqn = ((ISecurityPrincipal)hostedidentity).GetQualifiedName();
            // The qualified name is turned into a selector; only an email-style selector yields a
            // domain.
            var selector = CommonConverters.IdentityConverter.ConvertToSelector(hisqn);
            string d;
            if (selector is EmailIdentitySelector e)
                d = e.Domain.Domain.Name;
            else
            {
                Warning(true, "E4668-05: unable to extract domain name from [" + selector + "].");
                // Any other selector logs a warning and falls back to "." as the domain passed to
                // the repository.
                d = ".";
            }
            return prefrep.GetServiceEndPoints(d, service);
        }

        ///<summary>New service endpoint.</summary>
        private HandshakeServiceBinding CreateServiceBinding(string stype, string uri, string at = null)
        {
            var sep = new HandshakeServiceBinding();
            sep.service = stype;
            sep.endpoint = uri;
            sep.token = at;
            return sep;
        }

        ///<summary>Obtain preference repository for given target.</summary>
        private IPreferenceRepository GetPreferenceRepository(IExecutionTarget target)
            => target.QueryGlobalAssets(new DigidPreferenceRepositoryStereoType()).OfType<IPreferenceRepository>().FirstOrDefault();

        ///<summary>Establish session from request pre-installed in headers.</summary>
        private bool EstablishSession(HttpContextBase context, out IWebBrowserSession session)
        {
            // Builds a cookie-based binder from the request context and the manager set by
            // SetSessionManager; TryGetSession's result decides whether Process continues.
            return ObjectFactory.CreateInstance<ICookieWebSessionBinder>(context, _manager).TryGetSession(out session);
        }
    }
}
