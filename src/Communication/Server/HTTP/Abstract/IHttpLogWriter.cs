using System;

namespace Communication.Server.HTTP.Abstract
{
	/// <summary>
	/// Interface for a logspace writer that is activated when an HTTP request has been serviced.
	/// </summary>

	public interface IHttpLogWriter : IDisposable
	{
		void			WriteLogRecord(HttpContextLocal context);
	}
}
