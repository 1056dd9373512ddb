/*
 * Exposes a certificate chain's length and an array of its chain keys.
 */
using Security;

namespace Security.Interfaces.Certificates
{
    public interface ICertificateChain
    {
        int ChainLength { get; }
        Key[] GetChainKeys();
    }
}
