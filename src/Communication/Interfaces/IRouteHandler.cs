using System.Web;

namespace Communication.Interfaces
{
	/// <summary>
	/// Interface supported by route handlers that provide the HTTP handler for a request context.
	/// </summary>

	public interface IRouteHandler
	{
		IHttpHandler GetHttpHandler(RequestContext rc);
	}

	public class RequestContext
	{
		public HttpContextBase		HttpContext { get; set; }
		public object				RouteData   { get; set; }
	}
}
