/*
 * Looks up private keys for certificates through PrivateKeyManager, keyed by a SHA-1 digest of the
 * certificate's SubjectPublicKeyInfo. The RSA helper tries that lookup first and falls back to the
 * key the certificate itself carries, warning when neither yields a key.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Serialization.BER;

namespace DORLERIA.Security
{
    public static class X509KeyExtensions
    {
        private static bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(X509KeyExtensions));

        public static T GetPrivateKey<T>(this X509Certificate2 c) where T : class
        {
            return PrivateKeyManager.Instance.GetPrivateKey<T>(c.GetDORLERIAKeyIdentifier());
        }

        public static RSA GetRSAPrivateKeyDORLERIA(this X509Certificate2 c)
        {
            RSA rsa = c.GetPrivateKey<RSA>();

            if (rsa is null)
            {
                // The miss on the managed lookup is logged only when this class's trace switch is
                // on; the final miss below is always logged.
                if (ShowWarnings) Log.CreateWarning().WithHeader($"W5073-29: PFX cached private-key not available.").Submit();
                rsa = c.GetRSAPrivateKey();
                if (rsa is null) Log.CreateWarning().WithHeader($"W5073-30: PFX private-key not available.").Submit();
            }
            return rsa;
        }

        public static byte[] GetDORLERIAKeyIdentifier(this X509Certificate2 cert)
        {
            byte[] keyIdentifier;

            BERNode
                n = BERNode.Parse(cert.RawData);         // the original parsing of a certificate is:  TBSCertificate, n.Nodes[0]
                                                         // followed by signatureAlgorithm n.Nodes[1]
            BERNode                                      // and then a signature   n.Nodes[2]
                n6 = n.Nodes[0].Nodes[6];

            // Index 6 of the TBSCertificate is SubjectPublicKeyInfo only when the explicit version
            // field is present, after version, serial, signature, issuer, validity and subject.
            keyIdentifier = n6.GetOuterBytes().ToSHA1();  // SHA-1 digest of SubjectPublicKeyInfo

            return keyIdentifier;
        }
    }
}
