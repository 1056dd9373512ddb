namespace DRATAVEL.Setup
{
	/// <summary>
	/// Whether the installed repository stands alone or takes part in a distributed network.
	/// </summary>
	public enum DRATAVELInstallationType
	{
		Standalone,
		Distributed
	}
}
