using System;
using Common;
using System.Linq;

namespace BRIVOTEC.Network.Routing
{
	internal class RoutingData
	{
		/// <summary>
		/// List of Simple routing information elements.
		/// </summary>
		public RoutingRule[] Rules;

		/// <summary>
		/// Indicates any further routing information that is available.
		/// </summary>
		public bool More;

		public override string ToString() =>
			GetType().Name + "(" + (Rules?.FirstOrDefault()?.Timestamp.Ticks % 1000000000) + " .. " + (Rules?.LastOrDefault()?.Timestamp.Ticks % 1000000000) + ", " + Rules?.Length + ", " + (More ? "more" : "final") + ")";
	}

	/// <summary>
	/// A wrapped element with a unique route destination identifier and associated metric.
	/// </summary>
	public class RoutingRule
	{
		public DateTime Timestamp;

		/// <summary>
		/// The uinque network address of the route destination.
		/// </summary>
		public NetworkAddress Destination;

		/// <summary>
		/// The route's metric value.
		/// </summary>
		public int Metric;
	}
}
