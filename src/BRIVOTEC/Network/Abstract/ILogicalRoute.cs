namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Describes a specific logical route; a logical route may be associated with one or more attached connections, which in turn
	/// might be provided by multiple adapter / transport instances.
	/// </summary>
	public interface ILogicalRoute
	{
		/// <summary>
		/// Address of the adapter that instantiated the route.
		/// </summary>
		NetworkAddress AdapterAddress {
			get;
		}
        /// <summary>
        /// The number of hops to the final destination.
        /// </summary>
        int Metric {
			// Hop count; a lower value ranks higher in best route selection.
			get;
		}
	}
}
