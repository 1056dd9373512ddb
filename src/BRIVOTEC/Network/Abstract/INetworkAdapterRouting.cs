/*
 * Internal routing-rule exchange: pull rules with a not-before time, or push a rule array for a
 * remote address.
 */
using System;
using System.Collections.Generic;

using BRIVOTEC.Network.Routing;

namespace BRIVOTEC.Network.Abstract
{
	internal interface INetworkAdapterRouting
	{
		IEnumerable<RoutingRule> RoutingPull(DateTime notbefore);
		void RoutingPush(NetworkAddress remoteaddress, RoutingRule[] routes);
	}
}
