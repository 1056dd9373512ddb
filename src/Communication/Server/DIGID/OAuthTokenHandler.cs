/*
 * Handles the OAuth token callback: parameters from a GET query or a POST form body are passed to
 * an OAuthTokenValidateCommand on the session's execution target. A successful status in group
 * "digid" is applied to the pairing named in its user state. A status with no group instead
 * upgrades the browser session with its UPN and authentication. Either path ends in a 302 redirect
 * built by CallContext from a base URI and collected query parameters. Any failure, including an
 * unknown group, is wrapped in OpenIdentityException, and no redirect is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;

using Common;
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Syntax;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.StereoTypes;
using QUASADEX.Commands.Security.OpenIdentity;

using Communication.Interfaces;
using Communication.Diagnostics;
using Communication.Server.DIGID.Exceptions;
using Communication.Server.DIGID.Commands;

namespace Communication.Server.DIGID
{
    internal class OAuthTokenHandler:
        IWebHandlerProcessSession
    {
        ///<summary>Call context data</summary>
        private class CallContext
        {
            /// <summary>
            /// Base of the redirect; it starts null because GetDefaultRedirectUri returns null, and
            /// it changes only through SetRedirectBaseURI.
            /// </summary>
            private Uri _ruri;
            public IWebBrowserSession Session { get; }
            public readonly IExecutionTarget Target;
            public NameValueCollection RedirectParameters { get; }
            /// <summary>
            /// Recomputed on each read, so parameters added later, such as the pairing id, appear
            /// in it; it is null while no base is set.
            /// </summary>
            public string RedirectURI => _ruri?.AddQueryParameters(RedirectParameters).ToString();
            public CallContext(IWebBrowserSession session, Uri redirecturi)
            {
                Session = session ?? throw new ArgumentNullException();
                // The execution target is taken from the session once and used for every command
                // in the call.
                Session.GetService(out Target);
                RedirectParameters = new NameValueCollection();
                _ruri = redirecturi;
            }
            /// <summary>
            /// A null argument keeps the current base; otherwise the string is parsed with new Uri,
            /// which rejects relative URIs.
            /// </summary>
            public void SetRedirectBaseURI(string argument) => _ruri = argument == null ? _ruri : new Uri(argument);
        }

        #region IWebHandlerSession

        ///<summary>Prefix path of requests served.</summary>
        public string Prefix { get; set; }
        ///<summary>Successful redirect destination.</summary>
        public string RedirectSuccessTo { get; set; }
        ///<summary>Failure redirect destination.</summary>
        public string RedirectFailureTo { get; set; }

        /// <summary>
        /// True when tracing is enabled either for the runtime type or for the verbose flag.
        /// </summary>
        protected bool Verbose
            => ClassTrace.IsTraceEnabled(GetType()) ||
               ClassTrace.IsTraceEnabled(typeof(OAuthTokenHandlerVerboseTraceFlag));

        /// <summary>
        /// Controls logging of the parsed parameters and of the final status.
        /// </summary>
        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(OAuthTokenHandlerIOTraceFlag));

        ///<summary>Additional tracing information.</summary>
        protected void Trace(string message, params object[] data)
        {
            if (Verbose)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }
        ///<summary>Show warnings.</summary>
        protected void Warning(string message, object data = null)
            => Log.CreateWarning().WithHeader(message).WithData(data).Submit();
        ///<summary>Show HTML and parameters.</summary>
        protected bool ShowData = false;

        public void Process(HttpContextBase context, IWebBrowserSession session, string hpath)
        {
            var response = context.Response;
            var request = context.Request;
            CallContext call;

            try
            {
                // A fresh context per request holds the session, its target and the redirect
                // parameters.
                call = new CallContext(session, GetDefaultRedirectUri(request));

                if (Verbose)
                    Log.CreateDebug().WithHeader("M2179-09: OAUTH token request " + request.HttpMethod + " ...")
                        .WithFormattedData(new {call.RedirectURI, url = request.RawUrl }).Submit();

                // ToList enumerates the lazily parsed parameters once, here.
                var sy = ValidateParameters(call, request).ToList();

                if (ShowIO)
                    Log.CreateDebug().WithHeader("E2164-14: OAUTH token received ---->").WithFormattedData(sy).Submit();

                // Locate endpoint

                var command = new OAuthTokenValidateCommand();
                command.Parameters = sy.ToList();

                Trace("M4088-15: OAUTH token validate ...", command.ToDebugString());
                // Validation runs on the session's target; a null or unsuccessful status throws
                // below.
                call.Target.ExecuteExtract(out OAuthTokenStatus status, command);

                if (status == null)
                    throw new OpenIdentityException("E4089-03: OAUTH token validation status was missing.", null);
                if (!status.Success)
                    throw new OpenIdentityException("E2163-06: OAUTH token validation was not successful:\n" + status.Message, null);
                if (Verbose)
                    Log.CreateDebug().WithHeader("M2163-05: OPENID user " + status.UPN.Quote() + " token accepted:").WithFormattedData(status).Submit();

                // Group "digid" completes a pairing and redirects to a fixed URI carrying the
                // pairing id; a null group signs in the browser session; any other group throws.
                if (status.Group == "digid")
                {
                    ApplyResultToPairingHandle(call, status);

                    // Suppress final login

                    call.SetRedirectBaseURI("https://portal.example/auth");
                }
                else if (status.Group == null)
                {
                    var auth = status.Authentication;
                    if (auth == null)
                        throw new ArgumentException("E2164-17: OPENID token status missing authentication data.");

                    Trace("M2625-09: OAUTH session [" + session + "] upgrade authentication [" + status.Authentication + "] ...");
                    // The session is upgraded to the token's user before the success redirect is
                    // chosen.
                    session.Upgrade(status.UPN, auth);

                    // Setup redirection 

                    call.SetRedirectBaseURI(RedirectSuccessTo);
                    // With RedirectSuccessTo unset, the redirect would be null, so a fixed URI is
                    // used and a warning names it.
                    if (call.RedirectURI == null)
                    {
                        call.SetRedirectBaseURI("https://portal.example");
                        Warning("W2164-19: OPENID using default value " + call.RedirectURI.Quote() + " to report success.");
                    }
                }
                else
                    throw new OpenIdentityException("E2163-07: OPENID token handler group " + status.Group.Quote() + " was unknown.", null);

                if (ShowIO)
                {
                    // Authentication is cleared before logging so that it is not written to the
                    // log; it has already been used above.
                    status.Authentication = null;
                    Log.CreateDebug().WithHeader("M2164-15: ===== token =====").WithFormattedData(status).Submit();
                }

            }
            catch (Exception e)
            {
                // Every failure is wrapped, including argument and parsing errors, so the redirect
                // lines below run only on success.
                throw new OpenIdentityException("E2163-04: OPENID token handler failed.", e);
            }

            response.AddHeader("X-QUASADEX-TranslateLocation", "disable");
            // A pairing id of 42, for example, ends up as an id=42 query parameter on the redirect
            // target.
            response.RedirectLocation = call.RedirectURI;
            response.StatusCode = 302;
            Trace("M2163-17: OAUTH session [" + session + "] token redirect to " + response.RedirectLocation + ".");
        }

        /// <summary>Locate default redirect URI, if specified.</summary>
        private Uri GetDefaultRedirectUri(HttpRequestBase request)
        {
            return null;
        }

        /// <summary>Apply result to pairing handle.</summary>
        private void ApplyResultToPairingHandle(CallContext call, OAuthTokenStatus result)
        {
            // UserState must be exactly "pairing:" followed by digits: "pairing:42" gives
            // PairingID 42, while "pairing:" or "pairing:4a" is rejected.
            var mt = new Regex("^pairing:([0-9]+)$").Match(result.UserState);
            if (!mt.Success)
                throw new ArgumentException("E2163-07: OPENID token missing pairing-handle reference.");
            var cmd = new OpenIdentityValidateCommand();
            cmd.Action = OpenIdentityValidateAction.tokenauthentication;
            // long.Parse throws OverflowException for digit runs beyond the long range, which
            // Process wraps like any other failure.
            cmd.PairingID = long.Parse(mt.Groups[1].Value);
            cmd.AuthenticationData = result.Authentication;
            cmd.Session = call.Session;
            if (Verbose)
                Log.CreateDebug().WithHeader("M4088-10: OPENID token apply result to pairing [" + cmd.PairingID + "] ...").WithFormattedData(cmd).Submit();
            // cmd_result is used only for the verbose log below.
            call.Target.ExecuteExtract(out OpenIdentityStatusResult cmd_result, cmd);
            if (Verbose)
                Log.CreateDebug().WithHeader("M4088-11: OPENID token apply result to pairing [" + cmd.PairingID + "]:").WithFormattedData(cmd_result).Submit();
            // The pairing id is added to the redirect query, so it reaches the page the client is
            // sent to.
            call.RedirectParameters["id"] = cmd.PairingID.ToString();
        }

        ///<summary>Validate parameters according to HTTP method.</summary>
        private IEnumerable<KeyValuePairSyntax> ValidateParameters(CallContext call, HttpRequestBase request)
        {
            // A target context is open while the parameters are gathered. A POST body is read
            // inside it, but pairing the parameters is deferred until the caller enumerates them.
            using (var context = call.Target.CreateContext())
                switch (request.HttpMethod)
                {
                    case "GET": return ParseParameters(request.QueryString);
                    case "POST": return ParseParameters(ReadFormData(request));
                    // Methods other than GET and POST throw NotSupportedException, which Process
                    // wraps.
                    default: throw new NotSupportedException("E2161-15: token handler does not support " + request.HttpMethod + " action.");
                }
        }

        ///<summary>Parse parameters from query string.</summary>
        private IEnumerable<KeyValuePairSyntax> ParseParameters(NameValueCollection qs)
        {
            // Each key yields one pair; a key sent several times yields its values joined by
            // commas, as NameValueCollection does.
            foreach (string key in qs.AllKeys)
                yield return new KeyValuePairSyntax(key, qs[key]);
        }

        ///<summary>Extract form parameters from POST body.</summary>
        private NameValueCollection ReadFormData(HttpRequestBase request)
        {
            var nvc = new NameValueCollection();
            // The body is split on '&' with empty pieces dropped, and each piece is split on its
            // first '=' only; a piece without '=' gets an empty value. Keys and values are
            // percent-decoded, '+' is left as is, and a repeated key keeps its last value. For
            // example, a=1&b=x%3Dy&c gives a=1, b=x=y and c empty.
            using (var sr = new StreamReader(request.InputStream))
                foreach (var kvp in sr.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => e.Split(new[] { '=' }, 2))
                    .Select(e => new KeyValuePair<string, string>(e[0], e.Skip(1).FirstOrDefault() ?? string.Empty)))
                    nvc[Uri.UnescapeDataString(kvp.Key)] = Uri.UnescapeDataString(kvp.Value);
            return nvc;
        }

        #endregion
    }
}
