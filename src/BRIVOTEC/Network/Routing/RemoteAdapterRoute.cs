using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Network.Routing
{
	/// <summary>
	/// Represents a logical route to a remote network adapter.
	/// </summary>
	internal class RemoteAdapterRoute : ILogicalRoute
	{
		/// <summary>
		/// Gets the adapter address.
		/// </summary>
		public NetworkAddress AdapterAddress
		{
			get;
		}

		/// <summary>
		/// Gets the routing metric.
		/// </summary>
		/// <remark>
		/// Metrics must be positive values.
		/// </remark>
		public int Metric
		{
			get;
		}

		/// <summary>
		/// Creates a new instance of the <seealso cref="RemoteAdapterRoute"/> class.
		/// </summary>
		/// <param name="remoteaddress">The route target network address.</param>
		/// <param name="metric">Initial metric (must be greater than zero).</param>
		public RemoteAdapterRoute(NetworkAddress remoteaddress, int metric)
		{
			// Checked only through the debug verifier, so a non-positive metric is not rejected at
			// run time.
			DebugVerifier.Assert(0 < metric);

			Metric			= metric;
			AdapterAddress	= remoteaddress;
		}

		public override string ToString()
		{
			return GetType().Name + "(" + AdapterAddress + ")";
		}
	}
}
