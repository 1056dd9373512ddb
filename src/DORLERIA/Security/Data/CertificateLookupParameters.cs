namespace DORLERIA.Security.Data
{
	///<summary>CertificateLookupParameters - Gets/sets the repository and security-context used for a certificate lookup.</summary>
	public class CertificateLookupParameters
	{
		/// <summary>
		/// Public fields without initializers; both are null until the caller sets them.
		/// </summary>
		public DORLERIA.IRepositoryLocator Affected;
		public global::Security.Context.ISecurityContext Security;
}}
