/*
 * Reads and writes entries in a service credential store over HTTP. Each request builds a
 * container from the access token in the Authorization or X-Authorization header and the service
 * query parameter, and decodes the Base32 key parameter into a UTF-8 string. GET returns the
 * stored bytes, POST stores the request body, and other methods get 403. A FileNotFoundException
 * becomes 404 without logging; any other exception becomes 403 with a summary in the body and a
 * warning in the log.
 */
using System;
using System.Text;
using System.Web;
using System.IO;

using Common;
using QUASADEX;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Commands;

using Communication.Interfaces;
using Communication.Diagnostics;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Security.OAuth;

namespace Communication.Server.DIGID
{
    ///<summary>Credentials store manager handler for DIGID protocol.</summary>
    public class P4653ScmHandler:
        CommonHandlerBase, Communication.Interfaces.IHttpHandler
    {
        #region IScmServiceStore

        ///<summary>Storage.</summary>
        public IServiceCredentialStore Store { get; set; }

        #endregion

        #region IHttpHandler

        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(P4653ScmHandler));
        public void ProcessRequest(HttpContextBase context)
        {
            var exception = (Exception)null;
            var request = context.Request;
            var response = context.Response;

            // A missing Store is reported like any other failure: as 403 with a logged warning.
            try
            {
                // Validate...

                if (Store == null)
                    throw new ApplicationException("E4653-06: SCM handler store unavailable.");

                // Obtain identity handle...

                var container = new ServiceCredentialContainer();
                container.AccessToken = ExtractAccessToken(ReadHeader(request.Headers, "Authorization", "X-Authorization"));
                container.ServiceName = request.QueryString["service"];

                // Dispatch...

                var bytekey = request.QueryString["key"];
                // An absent or empty key becomes null; otherwise the Base32 bytes are read as
                // UTF-8 text.
                bytekey = !string.IsNullOrEmpty(bytekey) ? Encoding.UTF8.GetString(Base32Encoding.GetBytes(bytekey)) : null;

                switch (request.HttpMethod)
                {
                    case "GET":
                        // A GET without a key is answered with a plain-text message and the
                        // default status rather than an error.
                        if (bytekey != null)
                        {
                            response.ContentType = "application/octet-stream";
                            response.OutputStream.Write(Store.Read(container, bytekey));
                        }
                        else
                        {
                            response.ContentType = "text/plain";
                            response.Write("M4660-14: key parameter was not specified.");
                        }
                        break;

                    case "POST":
                        // POST does not check the key and stores exactly ContentLength bytes of
                        // the body.
                        Store.Write(container, bytekey, request.BinaryRead(request.ContentLength));
                        break;

                    default:
                        response.StatusCode = 403;
                        response.Write("E4654-03: method " + request.HttpMethod + " was not supported.");
                        break;
                }
            }
            catch (FileNotFoundException)
            {
                response.StatusCode = 404;
                response.ContentType = "text/plain";
                response.Write("E4654-06: item not found.");
            }
            catch (Exception e)
            {
                // Recorded so that the finally block logs a warning after the error response is
                // written.
                exception = e;
                response.StatusCode = 403;
                response.ContentType = "text/plain";
                response.Write("E4654-05: method " + request.HttpMethod + " failed:\n" + e.ToSummaryString());
            }
            finally
            {
                if (exception != null)
                    Log.CreateWarning().WithHeader("E4654-05: SCM handler error [" + exception.GetType().Name + "]: " + exception.Message).WithExceptionData(exception).Submit();
            }
        }

        #endregion
    }
}
