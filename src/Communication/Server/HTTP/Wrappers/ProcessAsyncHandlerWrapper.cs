using System;
using System.Web;
using Communication.Interfaces;
using IHttpAsyncHandler = Communication.Interfaces.IHttpAsyncHandler;

namespace Communication.Server.HTTP.Wrappers
{
    /// <summary>
    /// Hands an asynchronous handler's begin and end calls through, so the context runs it on its
    /// own thread without a worker.
    /// </summary>
    internal class ProcessAsyncHandlerWrapper : HttpHandlerWrapper, IHttpAsyncHandler
    {
        private readonly IHttpAsyncHandler _handler;

        public ProcessAsyncHandlerWrapper(IHttpAsyncHandler handler) => _handler = handler;

        public override string ToString() => GetType().Name + "(" + _handler + ")";

        public bool IsReusable => _handler.IsReusable;

        public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
            => _handler.BeginProcessRequest(context, cb, extraData);

        public void EndProcessRequest(IAsyncResult result)
            => _handler.EndProcessRequest(result);
    }
}
