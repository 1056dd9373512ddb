using System;
using System.Diagnostics;
using System.Web;
using System.IO;

using Common;

using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL;

namespace DRATAVEL.Network.Abstract
{
    // A DRATAVELHttpHandlerBase creates a WebCallContext for an HttpContext and submits it to the IWebDispatcher (passed into it from the creator) via BeginRequest.
    // The request is completed via EndRequest, where errors are translated into the HTTP response.

    public abstract class DRATAVELHttpHandlerBase
    {
        // *****************************************************************************
        // ***     Public                                                            ***
        // *****************************************************************************
        #region Public

        public bool IsReusable => true;

        #endregion

        // *****************************************************************************
        // ***     Constructor                                                       ***
        // *****************************************************************************
        #region Constructor

        // Constructor. The argument is the dispatcher (IWebDispatcher) to use.

        public DRATAVELHttpHandlerBase(IWebDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public override string ToString() => GetType().Name;

        #endregion

        // *****************************************************************************
        // ***     Diagnostics                                                       ***
        // *****************************************************************************
        #region Diagnostics

        internal IWebDispatcher Dispatcher { get; }
        /// <summary>
        /// Evaluated on each call, so toggling the trace flag takes effect without restarting.
        /// </summary>
        protected bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELHandlerTraceFlag));

        /// <summary>
        /// Calls to Trace, including evaluation of their arguments, are removed in non-DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                // A null message falls back to a generic text naming this handler.
                throw new ApplicationException(message ?? $"M4263-08: DORLERIA check in [{this}].");
            }
        }

        #endregion

        // *****************************************************************************
        // ***     Implement IHttpAsyncHandler                                       ***
        // *****************************************************************************
        #region Implement IHttpAsyncHandler

        // BeginProcessRequest submits the request to the dispatcher via BeginRequest. EndProcessRequest is the completion principle. Errors are caught there and the HTTP
        // context translation is applied, so they do not terminate the web server.

        public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
        {
            // Runs before the dispatcher sees the request; with Trace compiled out the header
            // formatting costs nothing.
            Trace(ShowVerbose, $"M4295-03: CUBE context +++++ {context.Request.HttpMethod} {context.Request.Path}", context.Request.Headers.ToDebugString());

            OnBeforeProcess(context);

            // The context carries the callback and state so the dispatcher can return it as
            // AsyncState to EndProcessRequest.
            var wc = new WebCallContext(context, Dispatcher, cb, extraData);
            var ar = Dispatcher.BeginRequest(wc);

            return ar;
        }

        public void EndProcessRequest(IAsyncResult result)
        {
            // Complete the request and catch any nasty errors.

            var wc = (WebCallContext) result.AsyncState;
            // Taken before EndRequest so the error path can still write into the HTTP response.
            var hc = wc.HttpContext;

            try
            {
                // EndRequest rethrows any failure of the task; it is translated into the response
                // here instead of reaching the web server.
                Dispatcher.EndRequest(result);
            }
            catch (Exception ex)
            {
                // Pruning unwraps to the significant inner exception so both the warning and the
                // translated status reflect the real cause.
                ex = ex.PruneToSignificant();
                // Disposed objects, missing files and access failures are expected outcomes and
                // are translated without a warning.
                Warning(IsUnusualException(ex), $"W4352-11: CUBE handler HTTP error [{ex.GetType().Name}]:", ex);
                WebTask.TranslateError(hc, ex);
            }

            Trace(ShowVerbose, $"M4295-04: CUBE context ----- {hc.Response.StatusCode}", hc.Response.Headers.ToDebugString());
        }

        private bool IsUnusualException(Exception ex) => !(ex is ObjectDisposedException) && !(ex is FileNotFoundException) && !(ex is CubeAccessException);

        // ProcessRequest is a simple entry point. 

        public void ProcessRequest(HttpContextBase context)
        {
            // Synchronous path: with no callback, EndProcessRequest must wait on the returned
            // result before the response completes.
            EndProcessRequest(BeginProcessRequest(context, null, null));
        }

        // OnBeforeProcess is also a simple implementation of adding connection parameters to keep-alive.

        private void OnBeforeProcess(HttpContextBase context)
        {
            // The comparison ignores case; a missing Connection header never matches, so no header
            // is added.
            if ("keep-alive".Equals(context.Request.Headers["Connection"], StringComparison.InvariantCultureIgnoreCase))
            {
                context.Response.AddHeader("Connection", "Keep-Alive");
            }
        }

        #endregion
    }
}
