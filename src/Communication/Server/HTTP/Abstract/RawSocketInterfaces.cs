using System;
using System.IO;
using System.Threading.Tasks;

namespace Communication.Server.HTTP.Abstract
{
	/// <summary>
	/// Context of a connection that can be switched from HTTP request/response processing to a raw socket service.
	/// </summary>

	public interface IRawSocketContext
	{
		int							ID						{ get; }
		bool						IsConnected				{ get; }
		Stream						Socket					{ get; }

		/// <summary>
		/// Switching happens only after the current response has been sent; the service then owns
		/// the stream until it calls Close.
		/// </summary>
		Task SwitchToRawMode(IRawSocketService ws, object rsparam);
		void SetTimeout(object key, double timeout, Action callback);
		void ClearTimeout(object key);
		void ExtendSession();
		void Close();
	}

	/// <summary>
	/// Service that takes over a connection once it has been switched to raw mode.
	/// </summary>

	public interface IRawSocketService
	{
		event EventHandler Closed;

		/// <summary>
		/// Receives the same rsparam that was passed to SwitchToRawMode.
		/// </summary>
		void Start(IRawSocketContext context, object rsparam);
		void Stop(IRawSocketContext context);
	}
}
