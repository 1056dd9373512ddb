using System.Web;
using Common;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP.Implementation
{
	/// <summary>
	/// Events reported about a communicating client entity in the HTTP Server environment.
	/// </summary>

	public enum HttpServerClientEvent
	{
		/// <summary>
		/// For each request, ExecuteRun and ExecuteCompleted bracket the handler; Closed is
		/// reported once when the connection ends.
		/// </summary>
		Created,
		Closed,
		ExecuteCompleted,
		ExecuteRun,
	}
}
