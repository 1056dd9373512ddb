/*
 * Credential object that can validate authentication and also exposes the principal identity it is
 * tied to.
 */
using Security.Interfaces.Authentication;
using Common;


namespace QUASADEX.Interfaces
{
    public interface  ICredentialCertificate : ICredentialObject, IAuthenticationCredentialValidator
    {
        #region Members

        IPrincipalHandle Identity { get; }

        #endregion
    }
}
