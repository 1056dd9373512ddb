/*
 * A credential entry with a fixed identity and validator given at construction; the user name goes
 * to the base CredentialEntry. Both properties return the stored values unchanged.
 */
using QUASADEX.Interfaces;
using global::Security.Interfaces.Authentication;

namespace QUASADEX.Security.Credentials
{
	internal class StaticCredentialEntry : CredentialEntry
	{
		private readonly IAuthenticationCredentialValidator _validator;
		private readonly IPrincipalHandle _identity;

		public override IPrincipalHandle Identity
		{
			get { return _identity; }
		}

		public override IAuthenticationCredentialValidator Validator
		{
			get {  return _validator; }
		}

		public StaticCredentialEntry(IPrincipalHandle p, string username, IAuthenticationCredentialValidator validator)
			: base(username)
		{
			_identity = p;
			_validator = validator;
		}
	}
}
