/*
 * Creates PfxChainValidator instances behind IChainValidator, either with an explicit trust
 * manager or from the certificates alone. It also holds a private helper that copies a certificate
 * and attaches its RSA private key again.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DORLERIA.Security.Abstract;

namespace DORLERIA.Security
{
    public static class X509ValidatorFactory
    {
        public static IChainValidator CreateChainValidator(ICertificateTrustManager trust, X509Certificate2Collection argcerts)
        {
            return new PfxChainValidator(trust, argcerts);
        }

        public static IChainValidator CreateChainValidator(params X509Certificate2[] argcerts)
        {
            return new PfxChainValidator(argcerts);
        }

        public static IChainValidator CreateChainValidator(X509Certificate2Collection argcerts)
        {
            return new PfxChainValidator(argcerts);
        }

        /// <summary>
        /// Utility to clone a certificate including the private key.
        /// adapted from https://stackoverflow.com/questions/42786986/how-to-create-a-x509certificate2-with-a-privatekey-from-a-pem-file-in-c-sharp
        /// See also: https://github.com/dotnet/runtime/issues/21183
        /// </summary>
        static X509Certificate2 CloneCertificate(X509Certificate2 certificate)
        {
            // A copy made from RawData has only the public part of the certificate.
            var result = new X509Certificate2(certificate.RawData);

            if (certificate.HasPrivateKey)
            {
                // A private key that is not RSA throws NotSupportedException instead of being
                // dropped silently.
                var privateKey = certificate.GetRSAPrivateKey() ??
                    throw new NotSupportedException();

                // CopyWithPrivateKey returns a new instance that joins the copied certificate with
                // the RSA key.
                result = result.CopyWithPrivateKey(certificate.GetRSAPrivateKey());
            }

            return result;
        }
    }
}
