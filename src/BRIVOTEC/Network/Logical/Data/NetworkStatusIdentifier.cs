namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Experimental, codes returned as part of low level network acknowledgments instead of success/failure
	/// </summary>
	enum NetworkStatusIdentifier
	{
		/// <summary>
		/// Explicit value so the code stays fixed in acknowledgments.
		/// </summary>
		ServiceResolver = 1
	}
	public enum TransmissionStatusCode
	{
		/// <summary>
		/// Success is zero; the failure codes follow in declaration order, so reordering changes
		/// their numbers.
		/// </summary>
		Success, UnspecifiedFailure, RouteUnavailable, ServiceUnavailable, RequestNotSupported, NodeUnavailable
	}
}
