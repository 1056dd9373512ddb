namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Defines the service description resolution action to be performed.
	/// </summary>
	public enum ServiceResolverAction
	{
		/// <summary>
		/// Requests a service binding to a network endpoint.
		/// </summary>
		Lookup,
		/// <summary>
		/// Sends a publication for a new service instance.
		/// </summary>
		Publication,
		/// <summary>
		/// Revokes a service binding from the directory.
		/// </summary>
		Revoke
	}
}
