namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Status values returned by the service resolver.
	/// </summary>
	public enum ServiceResolverStatusCode
	{
		/// <summary>
		/// Failure codes start at 65, leaving the gap after zero unused.
		/// </summary>
		Successful = 0,
		UnspecifiedError = 65,
		ServiceNotFound = 66,
		ActionNotSupported = 67,
		BindingsUnavailable = 68,
		InvalidServiceName = 69
	}
}
