/*
 * Abstract base that pairs a user name, fixed at construction, with an identity and a credential
 * validator that subclasses supply.
 */
using QUASADEX.Interfaces;
using Security.Interfaces.Authentication;


namespace QUASADEX.Security.Credentials
{
	internal abstract class CredentialEntry
	// ==================================
	{
		public abstract IPrincipalHandle Identity { get; }

		public abstract IAuthenticationCredentialValidator Validator { get; }

		public string UserName { get; }

		public CredentialEntry(string username)
		{
			UserName					= username;
		}
	}
}
