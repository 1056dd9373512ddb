/*
 * Holds a fixed list of the types that make up the security principal component: principal and
 * authentication contracts, security methods, and the principal and name factories.
 */
using System;
using Security.Interfaces.Authentication;
using Security.Methods;

namespace Security.Configuration.Components
{
	public class SECURITY_PRINCIPAL_ComponentTypeSet
    {
		private readonly Type[] _types = new Type[] {
			typeof(Security.ISecurityPrincipal),
			typeof(Security.ISecurityPrincipalExtensions),
			typeof(IAuthenticationSite),
			typeof(IAuthenticationSession),
			typeof(Security.Interfaces.Authentication.IAuthenticationContext2),
			typeof(Security.SecurityMethod),
			typeof(Security.Methods.CredentialMethod),
			typeof(Security.Methods.PasswordMethod),
			typeof(PrincipalFactory),
			typeof(Security.Interfaces.IPrincipalValidationStatus),
			typeof(AuthenticatedNameFactory)
		};
    }
}
