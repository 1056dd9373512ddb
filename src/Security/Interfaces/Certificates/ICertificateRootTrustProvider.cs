/*
 * Lets a provider judge whether a key is acceptable as a root key or as a self-signed key.
 */
namespace Security.Interfaces.Certificates
{
    public interface ICertificateRootTrustProvider
    {
        bool IsValidRootKey(Key key);
        bool IsValidSelfSignedKey(Key key);
    }
}
