/*
 * Adds a SignPkcs1 extension on X509Certificate2 that signs the given bytes with the certificate's
 * RSA private key, using PKCS#1 v1.5 padding.
 */
namespace Communication.Server.DIGID.CA
{
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    static internal class CertificateMethods
    {
        public static byte[] SignPkcs1(this X509Certificate2 cert, byte[] tbs, HashAlgorithmName hashalg)
        {
            byte[] result;
            // The certificate must carry an RSA private key; the key object is disposed once the
            // signature is made.
            using (var rsa = cert.GetRSAPrivateKey())
            {
                result = rsa.SignData(tbs, hashalg, RSASignaturePadding.Pkcs1);
            }
            return result;
        }
    }
}
