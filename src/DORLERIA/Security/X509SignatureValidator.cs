/*
 * Verifies that an issuer's key signed a certificate. The signature-algorithm OID picks the hash.
 * The signed TBSCertificate bytes and the signature bit string are taken from the certificate's
 * DER. Verification runs with ECDSA or RSA PKCS#1 v1.5, depending on the OID arc. A rejected
 * signature is logged as a warning; an unknown algorithm throws.
 */
using Common;
using Serialization.BER;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security
{
    internal static class X509SignatureValidator
    {
        private static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", "X509SignatureValidator", message).WithData(data).Submit();
        }

        public static bool CheckSignature(X509Certificate2 cert, X509Certificate2 issuer)
        {
            bool good;
            byte[] tbsCertificate = cert.RawData;
            HashAlgorithmName hashAlgorithmName;

            // Each hash size pairs an RSA PKCS#1 OID with the ECDSA OID that uses the same hash.
            switch (cert.SignatureAlgorithm.Value)
            {
                case "1.2.840.113549.1.1.5":
                case "1.2.840.10045.4.1":
                    hashAlgorithmName = HashAlgorithmName.SHA1;
                    break;

                case "1.2.840.113549.1.1.11":
                case "1.2.840.10045.4.3.2":
                    hashAlgorithmName = HashAlgorithmName.SHA256;
                    break;

                case "1.2.840.113549.1.1.12":
                case "1.2.840.10045.4.3.3":
                    hashAlgorithmName = HashAlgorithmName.SHA384;
                    break;

                case "1.2.840.113549.1.1.13":
                case "1.2.840.10045.4.3.4":
                    hashAlgorithmName = HashAlgorithmName.SHA512;
                    break;

                default:
                    throw new NotSupportedException("E5002-15: signature algorithm " + cert.SignatureAlgorithm?.ToString() + " was not supported.");
            }

            var
                cert_n = BERNode.Parse(cert.RawData);

            // Nodes[2] is the signature value and Nodes[0] the TBSCertificate; its outer bytes,
            // tag and length included, are exactly what the issuer signed.
            byte[]
                cert_n2 = cert_n.Nodes[2].GetBitString(),
                cert_n0 = cert_n.Nodes[0].GetOuterBytes();

            // OIDs under 1.2.840.10045 are ECDSA; every other supported OID is RSA.
            if (cert.SignatureAlgorithm.Value.StartsWith("1.2.840.10045.", StringComparison.Ordinal))
            {
                using (ECDsa ecPublicKey = issuer.GetECDsaPublicKey())
                {
                    // The ECDSA signature is DER-encoded, but VerifyData expects fixed-width r and
                    // s, so it is converted first. The field size rounds the key size up to whole
                    // bytes: P-256 gives 32, and P-521 gives (521 + 7) / 8 = 66.
                    good = ecPublicKey.VerifyData(cert_n0, DerToP1363(cert_n2, (ecPublicKey.KeySize + 7) / 8), hashAlgorithmName);
                }
            }
            else
            {
                using (RSA rsaPublicKey = issuer.GetRSAPublicKey())
                {
                    good = rsaPublicKey.VerifyData(cert_n0, cert_n2, hashAlgorithmName, RSASignaturePadding.Pkcs1);
                }
            }


            if (!good) Trace(true, LogSeverity.Warning, "W4812-04: signature " + cert.Subject + " <- " + issuer.Subject + " was not accepted (" + issuer.GetCertHashString() + ").", data: new object[] {
                "SubjectCert: " + cert?.ToString(),
                "IssuerCert: " + issuer?.ToString(),
                "HashAlgorithm: " + hashAlgorithmName.ToString()
            });

            return good;
        }

        private static byte[] DerToP1363(byte[] der, int fieldSize)
        {
            // The DER sequence holds r and s; each goes right-aligned into its half of the result.
            var sig = BERNode.Parse(der);
            byte[] result = new byte[2 * fieldSize];
            for (int i = 0; i < 2; i++)
            {
                var digits = sig.Nodes[i].GetUnsignedInteger();
                // With a field size of 32, an r of 31 bytes lands at offset 1 behind a zero byte,
                // and s fills up to byte 64. A value longer than the field gives a negative
                // offset, and BlockCopy throws.
                Buffer.BlockCopy(digits, 0, result, (i + 1) * fieldSize - digits.Length, digits.Length);
            }
            return result;
        }

    }
}
