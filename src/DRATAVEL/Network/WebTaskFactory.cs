/*
 * Turns an incoming HTTP request into the WebTask that will serve it. Create reads the path
 * relative to the application, picks an API method name from the first path segment or the HTTP
 * verb, resolves the caller's authorization ticket onto the call context, and then builds the task
 * type that matches the method name. Routing details live only in a local RoutingAttributes
 * instance for the duration of the call.
 */
namespace DRATAVEL.Network
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Web;
    using DRATAVEL.Network.Abstract;
    using DRATAVEL.Security;
    using Common;
    using Communication.Interfaces.HTTP;
    using DRATAVEL.Network.Host;

    internal static class WebTaskFactory
    {
        /// <summary>
        /// Static switch for the debug log written at the end of Create, shared by all requests.
        /// </summary>
        public static bool ShowVerbose;

        public static WebTask Create(WebCallContext cc)
        {
            var context = cc.HttpContext;
            var request = context.Request;

            WebTask result;

            // parse the routing attributes
            var rat = new RoutingAttributes();

            rat.RequestContentType = request.ContentType;
            rat.PathSegments = GetApplicationRelativePath(request);
            rat.HttpMethod = request.HttpMethod;
            rat.APIMethod = GetAPIMethod(rat);
            rat.RawAuthorization = request.Headers["Authorization"]; // e.g., Bearer <token>
            // A ticket already set by the hosting security context wins; only otherwise is the
            // Authorization header read.
            if (context is IHttpContextSecurity security && security.SecurityContext is IAuthorizationTicket ticket)
            {
                cc.Ticket = ticket;
            }
            else
            {
                rat.AccessToken = GetAccessToken(rat.RawAuthorization);

                if (rat.AccessToken != null)
                {
                    // A bearer token is checked through the dispatcher's database accessor; with
                    // no token the caller gets an anonymous ticket, whose IsAuthenticated value
                    // decides the header below.
                    cc.Ticket = cc.Dispatcher.GetDatabaseAccessor().AuthCheck(rat.AccessToken);
                }
                else
                {
                    cc.Ticket = new AuthorizationTicket()
                    {
                        UserName = "anonymous",
                    };
                }
            }

            // Unauthenticated calls are still routed; they are only marked here with an
            // X-Auth-Status header.
            if (!cc.Ticket.IsAuthenticated)
            {
                context.Response.AddHeader("X-Auth-Status", "anonymous");
            }

            // Matching is case-sensitive, so a first segment such as "query" ends in
            // ArgumentException; PUT and POST both map to the put task, and only GET receives the
            // path segments.
            switch (rat.APIMethod)
            {
                case "STATUS":
                    result = new CUBE_STATUS(cc); 
                    break;

                case "AUTH":
                    result = new CUBE_AUTH(cc);
                    break;

                case "ATTACH":
                    result = new CUBE_ATTACH(cc);
                    break;

                case "DELETE":
                    result = new CUBE_DELETE(cc);
                    break;

                case "GET":
                    result = new CUBE_GET(cc, rat.PathSegments);
                    break;

                case "HEAD":
                    result = new CUBE_HEAD(cc);
                    break;

                case "MANIFEST":
                    result = new CUBE_MANIFEST(cc);
                    break;

                case "QUERY":
                    result = new CUBE_QUERY(cc);
                    break;

                case "RETAIN":
                    result = new CUBE_RETAIN(cc);
                    break;

                case "PUT":
                case "POST":
                    result = new CUBE_PUT(cc); 
                    break;

                case "SUBSCRIBE":
                    result = new CUBE_SUBSCRIBE(cc);
                    break;

                case "PULL":
                    result = new CUBE_PULL(cc);
                    break;

                case "PUSH":
                    result = new CUBE_PUSH(cc);
                    break;

                case "OPTIONS":
                    result = new CUBE_OPTIONS(cc);
                    break;

                default:
                    throw new ArgumentException("E4265-15: CUBE web API method " + rat.APIMethod + " not supported.");
            }

            if (ShowVerbose)
            {
                Log.CreateDebug()
                   .WithHeader("M4267-14: CUBE web API task [" + result + "] " + rat.PathSegments.ToSeparatorList("/") + ":")
                   .WithFormattedData(new { rat.RequestContentType, rat.PathSegments, rat.HttpMethod, rat.APIMethod })
                   .Submit();
            }

            return result;
        }

        /// <summary>
        /// The first path segment names the method unless it is empty or contains a dot, in which
        /// case the HTTP verb is used; for example segments ["QUERY", "x"] give QUERY, while
        /// ["index.html"] under an HTTP GET give GET.
        /// </summary>
        private static string GetAPIMethod(RoutingAttributes rat)
        {
            var first = rat.PathSegments.FirstOrDefault();

            var result = rat.HttpMethod;

            if (!string.IsNullOrEmpty(first))
            {
                if (!first.Contains('.'))
                {
                    result = first;
                }
            }

            return result;
        }

        private static string[] GetApplicationRelativePath(HttpRequestBase request)
        {
            string[] result;

            var appPath = request.ApplicationPath;
            var reqPath = request.Path;

            // A request path outside the application path is rejected; otherwise the application
            // prefix is cut off before the rest is split into segments.
            if (!reqPath.StartsWith(appPath))
            {
                throw new ApplicationException("E4267-15: unexpected request path.");
            }

            reqPath = reqPath.Substring(appPath.Length);
            result = Common.PathBuilder.Parse(reqPath).ToArray();

            return result;
        }

        private static string GetAccessToken(string argument)
        {
            string result = null;

            if (!string.IsNullOrWhiteSpace(argument))
            {
                // Splits into at most two parts so the token keeps any later spaces, and the
                // scheme is compared case-insensitively; for example "Bearer abc" gives "abc",
                // while "bearer" alone and "Basic xyz" both give null.
                var split = argument.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 0)
                {
                    var first = split[0].ToLower();
                    if ("bearer" == first)
                    {
                        if (split.Length > 1)
                        {
                            result = split[1];
                        }
                    }
                }
            }

            return result;
        }

        private class RoutingAttributes
        {
            public string RequestContentType;
            public string[] PathSegments;
            public string HttpMethod;
            public string APIMethod;
            public string RawAuthorization;
            public string AccessToken;
        }
    }
}
