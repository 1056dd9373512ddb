/*
 * Credential entry whose identity and validator are resolved on first access through the two
 * supplied callbacks, not in the constructor. Reading Validator first resolves Identity, because
 * the lookup callback receives the resolved identity.
 */
using System;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Interfaces;
using Security.Interfaces.Authentication;


namespace QUASADEX.Security.Credentials
{
	internal class CatalogCredentialEntry : CredentialEntry
	// ====================================================
	{
		private readonly Lazy<IPrincipalHandle> _identity;
		private readonly Lazy<IAuthenticationCredentialValidator> _validator;

		public override IPrincipalHandle Identity => _identity.Value;

		public override IAuthenticationCredentialValidator Validator => _validator.Value;

		public CatalogCredentialEntry(string username, Func<CredentialEntry, IPrincipalHandle> resolve, Func<IPrincipalHandle, IAuthenticationCredentialValidator> lookup)
			: base(username)
		{
			// Passing this lets the resolver read UserName; in its default mode Lazy runs each
			// factory at most once, even under concurrent access.
			_identity				= new Lazy<IPrincipalHandle>(() => resolve(this));
			_validator				= new Lazy<IAuthenticationCredentialValidator>(() => lookup(Identity));
		}
	}
}
