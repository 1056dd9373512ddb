/*
 * Creates the extended log writer lazily on first use, taking the EnableLogging and LogDirectory
 * values from that moment. Each record written adds to a call count, and a write failure becomes a
 * warning.
 */
using Common;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Logging;
using System;

namespace Communication.Server.HTTP.Implementation.Server
{
	using global::System;
	using global::System.Threading;

	public abstract class HttpServer04Logging : HttpServer03Contexts
	{
		private readonly Lazy<HttpExtendedLogWriter> _log;
		protected IHttpLogWriter LogWriter => _log.Value;

		/// <summary>
		/// Changes to EnableLogging or LogDirectory after the first record is written do not reach
		/// the writer.
		/// </summary>
		public HttpServer04Logging() => _log = new Lazy<HttpExtendedLogWriter>(AcquireLogWriter);

		private HttpExtendedLogWriter AcquireLogWriter()
		{
			return (new HttpExtendedLogWriter()
			{
				EnableLogging = EnableLogging,
				LogDirectory = LogDirectory,
			});
		}
		private int _callcount = 0;
		public override int CallCount => _callcount;

		internal void WriteLogRecord(Context.HttpContext090Others context)
		{
			// The call is counted even when the write then fails.
			Interlocked.Increment(ref _callcount); // context can come from multiple threads
			try
			{ LogWriter.WriteLogRecord(context); }
			catch(Exception ex)
			{ Warning("W2373-25: HTTP server log write error:\n" + ex.ToSummaryString()); }
		}
	}
}
