using System.Collections.Generic;
using BRIVOTEC.Network.Physical.Elements;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Provides an interface to the physical connection manager used by a particular network instance.
	/// </summary>
	public interface IConnectionManager
    {
		/// <summary>
		/// Returns all connectors managed by the instance.
		/// </summary>
		IEnumerable<IConnector> Connectors { get; }
        /// <summary>
        /// Registers an outbound connector subject to management.
        /// </summary>
        void Register(IConnector connector);
        /// <summary>
        /// Selects an existing connector or creates a new appropriate one in support of
        /// the send operation.
        /// </summary>
        IConnector Select(NetworkAddress address);
		/// <summary>
		/// Retrieve a list of end points suitable for use in publishing.
		/// </summary>
		IEnumerable<AdapterData> QueryPublicationEndpoints();
	}
}
