/*
 * Contract through which PrincipalFactory delegates building principals from a store and a
 * certificate.
 */
using System;

namespace Security
{
	public interface ISecurityPrincipalFactory
	{
		ISecurityPrincipal CreatePrincipal(IServiceProvider store, ICertificate certificate);
	}
}
