/*
 * Per-request state for an asynchronous HTTP call, handed back to its AsyncCallback when finished.
 * It carries the request context, a sequential ID, the browser session it is bound to, and the
 * handler wrapper with its logical path. Completion and session binding are guarded so that
 * repeated calls cannot fire the callback twice or swap the session.
 */
using System;
using System.Threading;
using System.Web;
using Communication.Interfaces;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP
{
    internal class HttpAsyncCallContext : IAsyncResult, IHttpCallContext
    {
        private int _completed;
        /// <summary>
        /// Shared by all instances, and Interlocked.Increment keeps IDs unique across threads,
        /// starting at 1.
        /// </summary>
        private static int _sequence;
        public HttpContextBase Context { get; private set; }
        public AsyncCallback Callback { get; private set; }
        public int ID { get; private set; }
        public bool IsCompleted { get; private set; }
        /// <summary>
        /// No wait handle is offered, so completion is observed only through Callback.
        /// </summary>
        public WaitHandle AsyncWaitHandle { get { throw new NotSupportedException(); } }
        public object AsyncState { get; private set; }
        public bool CompletedSynchronously { get { throw new NotSupportedException(); } }
        public IWebBrowserSession Session { get; private set; }
        public HttpVirtualPath LogicalPath { get; private set; }
        public IHttpHandlerWrapper Wrapper { get; private set; }

        public HttpAsyncCallContext(HttpContextBase context, AsyncCallback cb, object extraData)
        {
            this.ID = Interlocked.Increment(ref _sequence);
            this.Context = context ?? throw new ArgumentNullException();
            this.Callback = cb ?? throw new ArgumentNullException();
            this.AsyncState = extraData;
        }

        public override string ToString()
        {
            return "HTTPCC(" + (Context?.ToString()) + ", " + this.ID + ")";
        }

        public void SetCompleted()
        {
            // Only the call that moves the counter from 0 to 1 marks completion and invokes the
            // callback; later calls do nothing.
            if (1 == Interlocked.Increment(ref _completed))
            {
                this.IsCompleted = true;
                this.Callback(this);
            }
        }

        public void BindToSession(IWebBrowserSession session)
        {
            // The first non-null session sticks: binding A and then A again passes, while binding
            // A and then B leaves A in place and throws.
            var session1 = session;
            var session2 = this.Session ?? session;
            this.Session = session2;
            if (session1 != session2)
                throw new InvalidOperationException("E2943-10: HTTP call context session already bound.");
        }

        public void SetWrapper(IHttpHandlerWrapper wrapper, HttpVirtualPath path)
        {
            this.Wrapper = wrapper;
            this.LogicalPath = path;
        }
    }
}
