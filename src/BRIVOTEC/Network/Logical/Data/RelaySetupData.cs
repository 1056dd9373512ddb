namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Optional setup carried by a relay message that initiates a relay connection.
	/// </summary>
	public class RelaySetupData
	{
		/// <summary>
		/// The destination the relay connects to (host:port), or null.
		/// </summary>
		public string NetworkDestination;

		/// <summary>
		/// The access token the sender presents, or null.
		/// </summary>
		public byte[] AccessToken;
	}
}
