using System;
using System.Web;
using Communication.Interfaces;
using IHttpAsyncHandler = Communication.Interfaces.IHttpAsyncHandler;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP.Wrappers
{
    /// <summary>
    /// Runs a handler that takes a call context: the call completes when the handler calls
    /// SetCompleted on it, which may be on another thread.
    /// </summary>
    internal class CallHandlerWrapper : HttpHandlerWrapper, IHttpCallHandlerWrapper, IHttpAsyncHandler
    {
        private readonly IWebHandlerCall _handler;

        public CallHandlerWrapper(IWebHandlerCall handler) => _handler = handler;

        public override string ToString() => GetType().Name + "(" + _handler + ")";

        public bool IsReusable => false;

        public void Process(IHttpCallContext call) => _handler.Process(call);

        public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
        {
            var call = new HttpAsyncCallContext(context, cb, extraData);
            call.SetWrapper(this, null);
            Process(call);
            return call;
        }

        public void EndProcessRequest(IAsyncResult result) { }
    }
}
