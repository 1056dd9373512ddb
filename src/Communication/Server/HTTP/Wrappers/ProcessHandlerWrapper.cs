using System.Web;
using Communication.Interfaces;

namespace Communication.Server.HTTP.Wrappers
{
    /// <summary>
    /// Runs a handler that takes the context alone.
    /// </summary>
    internal class ProcessHandlerWrapper : HttpHandlerWrapper
    {
        private readonly IWebHandlerProcess _handler;

        public ProcessHandlerWrapper(IWebHandlerProcess handler) => _handler = handler;

        public override string ToString() => GetType().Name + "(" + _handler + ")";

        public override void Process(HttpContextBase context, IWebBrowserSession session, string hpath)
            => _handler.Process(context);
    }
}
