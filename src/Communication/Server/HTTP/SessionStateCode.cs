namespace Communication.Server.HTTP
{
	/// <summary>
	/// Codes are spaced out (0, 0x14, 0x64); None marks an invalid state.
	/// </summary>
	public enum SessionStateCode
	{
		/// <summary>Invalid state.</summary>
		None = 0x0000,

		/// <summary>Pairing process incomplete.</summary>
		Pairing = 0x0014,

		/// <summary>Authentication process complete.</summary>
		Authenticated = 0x0064
	}
}
