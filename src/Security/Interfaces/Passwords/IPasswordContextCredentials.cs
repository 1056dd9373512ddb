/*
 * Exposes who authenticated: host identity, authenticated name and the method used.
 */
namespace Security.Interfaces.Passwords
{
	public interface IPasswordContextCredentials
	{
		ISecurityPrincipal HostIdentity { get; }
		string AuthenticatedName { get; }
		object Method { get; }
	}
}
