using System.Web;
using Communication.Server.HTTP.Abstract;

namespace Communication.Interfaces
{
	/// <summary>
	/// Interface supported by web handlers that process a request together with the browser session and the handler path.
	/// </summary>

	public interface IWebHandlerProcessSession : IWebHandler
	{
		void Process(HttpContextBase context, IWebBrowserSession session, string hpath);
	}

	/// <summary>
	/// Interface supported by HTTP handlers that want to expose a server-side interface as part of the HTTP server implementation.
	/// </summary>

	public interface IHttpHandler
	{
		void ProcessRequest(HttpContextBase context);
	}

	/// <summary>
	/// Interface supported by HTTP handlers that want to override with different input parameter behaviors than (context)
	/// </summary>

	public interface IWebHandlerCall : IWebHandler
	{
		void Process(IHttpCallContext call);
	}
}
