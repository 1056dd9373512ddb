using System.Web;
using Communication.Interfaces;
using IHttpHandler = Communication.Interfaces.IHttpHandler;

namespace Communication.Server.HTTP.Wrappers
{
    /// <summary>
    /// Runs a plain synchronous HTTP handler.
    /// </summary>
    internal class DefaultHandlerWrapper : HttpHandlerWrapper
    {
        private readonly IHttpHandler _handler;

        public DefaultHandlerWrapper(IHttpHandler handler) => _handler = handler;

        public override string ToString() => GetType().Name + "(" + _handler + ")";

        public override void Process(HttpContextBase context, IWebBrowserSession session, string hpath)
            => _handler.ProcessRequest(context);
    }
}
