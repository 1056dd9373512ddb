/*
 * Groups a nonce, a certificate record and signature bytes, with no behaviour of its own.
 */
namespace Security.P5191.Data
{
    internal class ProtectedContent
    {
        public byte[] Nonce;
        public CertificateData Certificate;
        public byte[] SignatureData;
    }
}
