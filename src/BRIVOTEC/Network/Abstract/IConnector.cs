using System;
using System.Threading.Tasks;

using BRIVOTEC.Network.Physical.Elements;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Connector
	/// 
	/// Defines high level network artifacts that handle and maintain a single specific network path; may be
	/// considered to be an adapter of sorts, as it leverages a lower level construct to abstract away the mechanisms
	/// utilized to carry network messages to a specific peer.
	/// </summary>

	public interface IConnector : IDisposable
    {
		/// <summary>
		/// Error condition, where applicable.
		/// </summary>
       Exception? Error { 
            // Null unless the connector has recorded an error.
            get; 
       }
		/// <summary>
		/// Defines whether the logical connection is active, and usable.
		/// </summary>
		bool IsConnected {
            get;
        }
		/// <summary>
		/// Defines whether the logical connection has been closed, and is thusly unusable.
		/// </summary>
		bool IsClosed {
            // Once closed, a connector is not reused; callers must obtain another from the
            // connection manager.
            get;
        }
		/// <summary>
		/// Defines whether the logical connection has experienced a terminal error condition,
		/// and is thusly unusable.
		/// </summary>
		bool IsFailed {
            // A failed connector is terminal, and Error normally holds the cause.
            get;
        }
		/// <summary>
		/// Determines whether the connection was initiated locally or an some kind of listener.
		/// </summary>
		bool IsInbound {
            get;
        }
		/// <summary>
		/// Network address of the local end point.
		/// </summary>
		NetworkAddress? LocalAddress {
            // Null until the local address is known, for example before the handshake completes.
            get;
        }
		/// <summary>
		/// Optional endpoint data.
		/// </summary>
		object? LocalEP {
            get;
        }
		/// <summary>
		/// Network address of the remote endpoint.
		/// </summary>
		NetworkAddress? RemoteAddress {
            // Null until the peer identifies itself.
            get;
        }
		/// <summary>
		/// Adapter metadata; typically used for public connections.
		/// </summary>
		AdapterData? RemoteAdapterData {
            // Null for connectors with no adapter metadata.
            get;
        }
		/// <summary>
		/// Optional endpoint data.
		/// </summary>
		Object? RemoteEP {
            get;
        }
		/// <summary>
		/// Called when the state of the connector changes; typically from some form of I/O that results
		/// in a transition from Connecting to Connected, or another state.
		/// </summary>
		event EventHandler? StateChanged;
		/// <summary>
		/// INITIATE the transmission of a logical network message.
		/// </summary>
		Task Dispatch(Message message);
		/// <summary>
		/// Open the connection, disconnect, close endpoints.
		/// </summary>
		void Start();
		/// <summary>
		/// Close the connector, free its resources, and leave things tidy.
		/// </summary>
		void Stop();
    }
}
