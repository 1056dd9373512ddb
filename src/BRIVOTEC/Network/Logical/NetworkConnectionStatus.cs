namespace BRIVOTEC.Network.Logical
{
	// ---------------------------------------------------------------------------------
	/// <summary>
	/// M4055-01: bus connection status.
	/// </summary>
	public class NetworkConnectionStatus
	{
		/// <summary>
		/// int: number of active connections.
		/// </summary>
		public int ActiveConnections;

		/// <summary>
		/// string[]: active endpoints.
		/// </summary>
		public string[] ActiveEndpoints;

		/// <summary>
		/// int: number of outgoing connections.
		/// </summary>
		public int OutgoingConnections;
	}
}
