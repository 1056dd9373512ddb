using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Web;

using Common;

using DORLERIA.Streams.Abstract;

using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Security;

namespace DRATAVEL.Network.Abstract
{
    // A WebTask runs one CUBE web API request. OnBegin starts the work; it returns true when the
    // work is done, or false when it completes later through SetComplete. The task is also the
    // function call context of the request.

    public abstract class WebTask : IFunctionCallContext
    {
        /// <summary>
        /// Completed by SetComplete; its AsyncState is the call context, which the handler reads
        /// back in EndProcessRequest.
        /// </summary>
        private readonly TaskCompletionSource<object> _completion;

        // *****************************************************************************
        // ***     Public                                                            ***
        // *****************************************************************************
        #region Public

        public WebCallContext CC { get; }

        public IAsyncResult AsyncResult => _completion.Task;

        /// <summary>
        /// The API method, from the task's class name: CUBE_QUERY is "QUERY".
        /// </summary>
        public string Method => GetType().Name.Replace("CUBE_", "");

        public override string ToString() => GetType().Name;

        #endregion

        // *****************************************************************************
        // ***     Constructor                                                       ***
        // *****************************************************************************
        #region Constructor

        protected WebTask(WebCallContext cc)
        {
            CC = cc ?? throw new ArgumentNullException(nameof(cc));
            _completion = new TaskCompletionSource<object>(cc);
        }

        #endregion

        // *****************************************************************************
        // ***     Protected                                                         ***
        // *****************************************************************************
        #region Protected

        protected HttpRequestBase Request => CC.HttpContext.Request;

        protected HttpResponseBase Response => CC.HttpContext.Response;

        protected virtual bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELHandlerTraceFlag));

        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DRATAVELWebTaskIOTraceFlag));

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
                throw new ArgumentException(message ?? $"E4263-12: CUBE check in [{this}].");
            }
        }

        /// <summary>
        /// Starts the work; true means the work is done and the task completes at once.
        /// </summary>
        protected virtual bool OnBegin() => true;

        protected virtual void OnComplete(Exception error)
        {
        }

        #endregion

        // *****************************************************************************
        // ***     Run and complete                                                  ***
        // *****************************************************************************
        #region Run and complete

        /// <summary>
        /// Runs OnBegin; an error there completes the task with that error.
        /// </summary>
        public IAsyncResult Begin()
        {
            try
            {
                if (OnBegin())
                {
                    SetComplete();
                }
            }
            catch (Exception ex)
            {
                SetComplete(ex);
            }

            return AsyncResult;
        }

        /// <summary>
        /// Completes the task once; the caller's callback then gets the result.
        /// </summary>
        public virtual void SetComplete(Exception error = null)
        {
            OnComplete(error);

            var done = (null == error) ? _completion.TrySetResult(null) : _completion.TrySetException(error);

            if (done)
            {
                CC.Callback?.Invoke(AsyncResult);
            }
        }

        /// <summary>
        /// Waits for the task and rethrows its error.
        /// </summary>
        public static void End(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes an error into the HTTP response: 401 for a failed authentication, 403 for denied
        /// access, 404 for a missing item, 500 for any other error; the body is the error's
        /// summary, which the client parses back.
        /// </summary>
        public static void TranslateError(HttpContextBase hc, Exception ex)
        {
            var response = hc.Response;

            switch (ex)
            {
                case CubeAuthenticationException _:
                    response.StatusCode = 401;
                    break;

                case CubeAccessException _:
                case AttachmentAccessException _:
                case UnauthorizedAccessException _:
                    response.StatusCode = 403;
                    break;

                case FileNotFoundException _:
                    response.StatusCode = 404;
                    break;

                default:
                    response.StatusCode = 500;
                    break;
            }

            response.ContentType = "text/plain";
            response.Write(ex.ToSummaryString());
        }

        #endregion

        // *****************************************************************************
        // ***     IFunctionCallContext                                              ***
        // *****************************************************************************
        #region IFunctionCallContext

        public IWebDispatcher Dispatcher => CC.Dispatcher;

        public IDRATAVELDA DA => Dispatcher.GetDatabaseAccessor(Ticket);

        public ILocalStreamRepository LSR => Dispatcher.LSR;

        public IAuthorizationTicket Ticket => CC.Ticket;

        public INotificationManager Notifications => Dispatcher.Notifications;

        public object HC => CC.HttpContext;

        public ICubeRepositoryDispatcher DispatcherR => Dispatcher;

        public object ConsensusNode => null;

        #endregion
    }
}
