/*
 * Central creation point for principals, where certificate principals can be sent to a replaceable
 * factory.
 */
using Security.Principals;
using System;

namespace Security
{
	public static class PrincipalFactory
	{
		public static ISecurityPrincipalFactory CurrentFactory { get; set; }

		/// <summary>
		/// With CurrentFactory unset, a StandalonePrincipal is built, which throws when the store
		/// or certificate is null or the certificate is invalid.
		/// </summary>
		public static ISecurityPrincipal CreateCertificatePrincipal(IServiceProvider sp, ICertificate c)
		{
			if (CurrentFactory != null)
				return CurrentFactory.CreatePrincipal(sp, c);

			return new StandalonePrincipal(sp, c);
		}

		public static ISecurityPrincipal CreateBasicPrincipal(string name)
		{
			return new BasicPrincipal(name);
		}

		public static ISecurityPrincipal CreateAnonymousPrincipal()
		{
			return new AnonymousPrincipal();
		}
	}
}
