namespace BRIVOTEC.Contingent
{
	/// <summary>
	/// Why a node monitor is asked for: Unspecified admits only addresses the node knows as
	/// contingent nodes; the others admit the address directly.
	/// </summary>
	public enum GuardDisposition
	{
		Unspecified,
		Self,
		KnownMember,
		ServiceDirectory
	}
}
