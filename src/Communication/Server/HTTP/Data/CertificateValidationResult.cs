namespace Communication.Server.HTTP.Data
{
	/// <summary>
	/// Outcome of a client certificate validation; an accepted certificate may bring the security
	/// context the connection then carries.
	/// </summary>

	public class CertificateValidationResult
	{
		public bool					Accepted		{ get; set; }
		public object				SecurityContext	{ get; set; }
	}
}
