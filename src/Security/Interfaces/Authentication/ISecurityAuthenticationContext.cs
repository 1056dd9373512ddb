/*
 * Contracts for an authenticated session that exposes its name and key, and for a site whose
 * authentication can be upgraded or downgraded.
 */
using System;

namespace Security.Interfaces.Authentication
{
	public interface IAuthenticationSession : IServiceProvider
	{
		string AuthenticatedName { get; }
		string SessionKey { get; }
	}

	public interface IAuthenticationSite
	{
		object Authentication { get; }

		void Upgrade(string upn, object autharg);
		void Downgrade();
	}
}
