using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Server.Results
	{
	/// <summary>
	/// Represents the result value of the ServerStatusCommand.
	/// </summary>
	public class ServerStatusResult
		{
		/// <summary>
		/// Source code label of the ServerHandler.
		/// </summary>
		public string Label;

		/// <summary>
		/// Identifier of the ServerHandler.
		/// </summary>
		public long ID;

		/// <summary>
		/// The operational state of the ServerHandler instance.
		/// </summary>
		public ObjectState State;

		/// <summary>
		/// The network address of the server.
		/// </summary>
		public string NetworkAddress;

		/// <summary>
		/// Gets the number of outstanding network connections.
		/// </summary>
		public int? ConnectionCount;

		/// <summary>
		/// Gets the total number of outstanding calls.
		/// </summary>
		public int? CallCount;

		/// <summary>
		/// Gets the location of the Server.
		/// </summary>
		public string Location;

		/// <summary>
		/// Gets the server's logical network address.
		/// </summary>
		[HtmlHiddenCell]
		public string EndPoint;

		/// <summary>
		/// Gets the hosted implementation instance.
		/// </summary>
		public object Implementation;
		}
	}
