using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents information about a router adapter.
	/// </summary>
	public class RouterAdapterInfo
		{
		/*! The identifier of the adapter instance. */
		public long ID;

		/*! The identifier of the input-output interface. */
		public BinaryIdentifier AdapterIdentifier;

		/*! A human readable representation of the interface. */
		public string DisplayName;

		/*! True if the interface is a server; false if client. */
		public bool IsServer;

		/*! True if the interface is connected. */
		public bool IsConnected;

		/*! The number of sessions associated with the interface. */
		public int SessionCount;
		}
	}
