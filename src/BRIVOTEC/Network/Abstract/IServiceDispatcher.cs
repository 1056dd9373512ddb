using System;
using System.Collections.Generic;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Routes incoming messages to registered service nodes chosen by their selectors.
	/// </summary>
	public interface IServiceDispatcher
    {
		/// <summary>
		/// Enumerates all service nodes attached to the dispatcher.
		/// </summary>
		IEnumerable<INetworkNode> GetServiceNodes();
		/// <summary>
		/// Registers a service node for provision of a service.
		/// </summary>
		void RegisterService(INetworkNode node, Func<Message, bool> selector);
		/// <summary>
		/// Unregisters a service node.
		/// </summary>
		void UnRegisterService(INetworkNode node);
    }
}
