using System.Web;
using Communication.Interfaces;

namespace Communication.Server.HTTP.Wrappers
{
    /// <summary>
    /// Runs a handler that takes the context together with the browser session and handler path.
    /// </summary>
    internal class ProcessSessionHandlerWrapper : HttpHandlerWrapper
    {
        private readonly IWebHandlerProcessSession _handler;

        public ProcessSessionHandlerWrapper(IWebHandlerProcessSession handler) => _handler = handler;

        public override string ToString() => GetType().Name + "(" + _handler + ")";

        public override void Process(HttpContextBase context, IWebBrowserSession session, string hpath)
            => _handler.Process(context, session, hpath);
    }
}
