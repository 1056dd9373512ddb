using System.Net.Cache;
using System.Net.Security;
using System.Web;
using System.Web.SessionState;
using Communication.Interfaces;
using Communication.Interfaces.HTTP;

namespace Communication.Server.HTTP.Abstract
{
	/// <summary>
	/// Interface to the calling context, passed through into the implementation of an HTTP Handler when using wrapper provider.
	/// </summary>

	public interface IHttpCallContext
	{
		/// <summary>
		/// HTTP context.
		/// </summary>

		HttpContextBase			Context			{ get; }
		/// <summary>
		/// Stateful session for this request. Only defined after session is bound to the call context.
		/// </summary>
		IWebBrowserSession		Session			{ get; }
		/// <summary>
		/// Full virtual path for this request.
		/// </summary>
		HttpVirtualPath			LogicalPath		{ get; }
		/// <summary>
		/// Wrapper for the current location of the handler.
		/// </summary>
		IHttpHandlerWrapper		Wrapper			{ get; }

		void BindToSession(IWebBrowserSession session);
		void SetWrapper(IHttpHandlerWrapper wrapper, HttpVirtualPath path);
		void SetCompleted();
	}
}
