using System;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Common;
using Communication.Diagnostics;

namespace Communication.Server.HTTP.Abstract
{
	/// <summary>
	/// Connection context of the local HTTP server: one per accepted TCP client, carrying the
	/// request and response of the transaction in progress. Timeouts are in seconds.
	/// </summary>

	public abstract class HttpContextLocal : HttpContextBase
	{
		public static bool			DisabledConnectionIdleTimeout	= false;
		public static double		ConnectionIdleTimeoutLong		= 120.0;
		public static double		RequestReceiveTimeout			= 60.0;
		public static double		ResponseSendTimeout				= 60.0;
		public static double		DurationLimitDefault			= 300.0;

		public abstract int			ID				{ get; }
		public abstract TcpClient	Client			{ get; }
		public abstract EndPoint	ClientIP		{ get; }
		public abstract EndPoint	ServerIP		{ get; }
		public abstract DateTime	StartTime		{ get; }
		public abstract long		BytesReceived	{ get; }
		public abstract long		BytesSent		{ get; }
		public abstract long		InputBytes		{ get; }
		public abstract long		OutputBytes		{ get; }
		public abstract bool		IsSecure		{ get; }

		internal abstract HttpServer S				{ get; }

		public virtual bool			DisableTrace	=> false;
		public virtual bool			ShowHeaders		=> ClassTrace.IsTraceEnabled(typeof(HttpServerHeadersTraceFlag));
		public virtual bool			ShowSummary		=> ClassTrace.IsTraceEnabled(typeof(HttpServerSummaryTraceFlag));
		public virtual bool			ShowIO			=> ClassTrace.IsTraceEnabled(typeof(HttpServerIOTraceFlag));

		public abstract void Start();
		public abstract void Close();

		/// <summary>
		/// Called by the server once the per-client throttle lets this context run its handler.
		/// </summary>
		internal abstract void TriggerExecute();
	}
}
