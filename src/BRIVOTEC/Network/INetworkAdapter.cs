using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Security.Abstract;

namespace BRIVOTEC.Network
{
	/// <summary>
	/// INetworkAdapter
	/// 
	/// Defines the necessary interfaces between a network adapter object, and cooperating components.
	/// </summary>
	public interface INetworkAdapter : IDisposable, IServiceProvider
    {
        /// <summary>
        /// Connectors currently attached to the adapter, inbound and outbound alike.
        /// </summary>
        IEnumerable<IConnector> Connections {
            get;
        }
        /// <summary>
        /// Returns all logical entries managed by the adapter
        /// </summary>
        IEnumerable<ILogicalDestination> Entries { 
            get; 
        }
        /// <summary>
        /// Integral local instance identifier assigned upon configuration / initialization.
        /// </summary>
        int ID {
            // Fixed once the adapter is configured, so it identifies one adapter instance within
            // the local process.
            get; 
        }
        /// <summary>
        /// Network address of the local instance.
        /// </summary>
        NetworkAddress LocalAddress {
            get; 
            set;
        }
        /// <summary>
        /// Proscribed symbolic network name of the physical network instance.
        /// </summary>
        String? NetworkName { 
            // May be null when the adapter has no symbolic network name.
            get; 
            set; 
        }
        /// <summary>
        /// Raised when a connector attaches, detaches or changes state on this adapter.
        /// </summary>
        event EventHandler? ConnectionChange;
        /// <summary>Event raised when a change that affects routing occurs.</summary>
        event EventHandler? RoutingChange;
        /// <summary>Refresh events.</summary>
        event EventHandler? Tick;
        /// <summary>
        /// Bind the network adapter to a public identity or as part of a communications process.
        /// </summary>
        void Bind(Object argument, BindAction action = BindAction.Bind);
        /// <summary>
        /// Dispatches an inbound messages for routing or to a local service. Used to decouple incoming connection sources.
        /// </summary>
        void Dispatch(Message message, Object? source = null);
        /// <summary>
        /// Return the endpoints describing other bound network adapters in their respective network paths.
        /// </summary>
        IEnumerable<AdapterData> GetAdapterBindings(BindScope scope = BindScope.Default);
        /// <summary>
        /// Checks for unbound, blank-named, or non-system-defined (as in not 0.0.0.* local private network) addresses.
        /// </summary>
        bool IsLocalAddress(NetworkAddress address);
        /// <summary>
        /// Start the network interface and event thread.
        /// </summary>
        void Start();
        /// <summary>
        /// Whether a route to the address is currently known through this adapter.
        /// </summary>
        bool IsRouteAvailable(NetworkAddress address);
    }
    /// <summary>
    /// Asynchronous interface definition
    /// </summary>
    public interface INetworkAdapterAsync : INetworkAdapter
    {
        /// <summary>
        /// Bind a public identity or participate in a communications process asynchronously.
        /// </summary>
        Task BindAsync(Object argument, BindAction action = BindAction.Bind);
    }
}
