/*
 * Message-only TrustException subtype, caught by any TrustException handler.
 */
namespace QUASADEX.Exceptions
{
    public class TrustCertificateException : TrustException
    {
        public TrustCertificateException(string message) : base(message) { }
    }
}
