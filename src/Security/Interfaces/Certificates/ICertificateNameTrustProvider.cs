/*
 * Lets a provider decide whether a certificate's name is trusted, given its key chain.
 */
using Security;

namespace Security.Interfaces.Certificates
{
    public interface ICertificateNameTrustProvider
    {
        bool IsTrustedName(ICertificate certificate, Key[] keychain);
    }
}
