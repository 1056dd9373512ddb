namespace BRIVOTEC.Network.Physical
{
	/// <summary>
	/// Type identifiers a relay message carries to control the relay connection.
	/// </summary>
	public enum RelayMessageType
	{
		/// <summary>
		/// Opens the relay connection; the setup block names the network destination.
		/// </summary>
		Connect = 1
	}
}
