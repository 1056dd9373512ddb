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

            byte[]
                cert_n2 = cert_n.Nodes[2].GetBitString(),
                cert_n0 = cert_n.Nodes[0].GetOuterBytes();

            if (cert.SignatureAlgorithm.Value.StartsWith("1.2.840.10045.", StringComparison.Ordinal))
            {
                using (ECDsa ecPublicKey = issuer.GetECDsaPublicKey())
                {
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
            byte[] result = new byte[2 * fieldSize];
            int pos = 2 + ((der[1] & 0x80) != 0 ? der[1] & 0x7F : 0);
            for (int i = 0; i < 2; i++)
            {
                pos++;
                int len = der[pos++];
                if (len == 0x81) len = der[pos++];
                int skip = 0;
                while (len - skip > fieldSize && der[pos + skip] == 0) skip++;
                Buffer.BlockCopy(der, pos + skip, result, (i + 1) * fieldSize - (len - skip), len - skip);
                pos += len;
            }
            return result;
        }

    }
}
