using System;
using System.Collections.Generic;
using BRIVOTEC.Security;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Represents a known, bound, network recipient. Distinguished by having a one-to-many relation between the destination address 
	/// and the attached routes. Routes aggregate at this destination and are ranked by metric. In the event of multiple candidates with
	/// the same metric, the most recent route is selected.
	/// </summary>
	public interface ILogicalDestination
	{
		/// <summary>
		/// Returns all routes associated to the destination address.
		/// </summary>
		IEnumerable<ILogicalRoute> AllRoutes {
			// May be empty when every route has been removed.
			get;
		}
		/// <summary>
		/// Return the best route to the destination address.
		/// </summary>
		ILogicalRoute? BestRoute {
			// Null when no usable route exists; among equal metrics the newest route wins.
			get;
		}
		/// <summary>
		/// Final destination of the route.
		/// </summary>
		NetworkAddress DestinationAddress {
			// Shared by every route in AllRoutes.
			get;
		}
		/// <summary>
		/// Indicates whether the destination is reachable based on routes available through the local adapter instance.
		/// 
		/// Essentially this translates--the destination is available if at least one route is alive and healthy.
		/// </summary>
		bool IsAvailable {
			get;
		}
		/// <summary>
		/// Experimental, indicates that all routes to the destination are expired; enqueued messages will return an error.
		/// </summary>
		bool IsExpired {
			// When true, enqueued messages for this destination fail instead of waiting.
			get;
		}
		/// <summary>
		/// Last time the destination, or any of its constituent routes were modified.
		/// </summary>
		DateTime LastModified {
			get;
		}
	}
}
