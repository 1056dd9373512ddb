/*
 * Turns RSA keys, ECDsa keys and X.509 certificates into X4036PublicKeyInfo objects. Each carries
 * its encoding, a Base32 key identifier and whether a private key is usable. Certificates also
 * carry the certificate format and the certificate object itself, so the resulting KeyCertificate
 * returns that same instance without parsing it again.
 */
using Common;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BRIVOTEC.Security.Implementation
{
    /// <summary>
    /// Provides the default implementation of the cross platform security provider.
    /// </summary>
    [ObjectFactory(0)]
    public class X4036SecurityProvider :
        CubeNetSecurityProvider
    {
        public int ID { get; }

        public X4036SecurityProvider()
        {
            ID = ObjectNumberFactory.GetNextID();
        }

        public override string ToString() => $"{base.ToString()}({ID})";

        protected override CubeNetPublicKeyInfo LoadRsaKey(RSA rsa)
        {
            var privatekeyknown = false;
            var encoded = Encode(rsa, SecurityFormat.SubjectPublicKey);
            // RSA identifiers come from the shared converter, while the EC identifier below hashes
            // the encoding with SHA-1 directly.
            var keyid = (CubeNetSecurityConverter.GetKeyIdentifier(encoded)).ToBase32();
            privatekeyknown = IsPrivateKeyAvailable(rsa);
            return new X4036PublicKeyInfo(keyid, rsa, encoded, privatekeyknown);
        }

        protected override CubeNetPublicKeyInfo LoadECKey(ECDsa ec)
        {
            var privatekeyknown = false;
            var encoded = Encode(ec, SecurityFormat.SubjectPublicKey);
            var keyid = encoded.ToSHA1().ToBase32();
            privatekeyknown = IsPrivateKeyAvailable(ec);
            return new X4036PublicKeyInfo(keyid, ec, encoded, privatekeyknown);
        }

        protected override CubeNetPublicKeyInfo LoadX509Certificate(X509Certificate2 cert)
        {
            var privatekeyknown = false;
            AsymmetricAlgorithm key;
            // The encoding here is the whole certificate, not only its public key.
            var encoded = cert.RawData;
            var keyid = CubeNetSecurityConverter.GetKeyIdentifier(cert).ToBase32();
            // Private RSA is tried first, then public RSA, then EC (Mono has no ECDsa: asking an
            // RSA certificate for it throws), so the key object may hold no private part.
            var rsa = cert.GetRSAPrivateKey();
            if (null != rsa)
            {
                privatekeyknown = IsPrivateKeyAvailable(rsa);
                key = rsa;
            }
            else if (cert.GetRSAPublicKey() is RSA publicrsa)
            {
                // A public-only key leaves privatekeyknown false, as does the public EC branch
                // below.
                key = publicrsa;
            }
            else
            {
                var ec = cert.GetECDsaPrivateKey();
                if (null != ec)
                {
                    privatekeyknown = IsPrivateKeyAvailable(ec);
                    key = ec;
                }
                else
                {
                    key = cert.GetECDsaPublicKey();
                }
            }
            return new X4036PublicKeyInfo(keyid, key, encoded, privatekeyknown, CubeNetKeyFormat.X509EncodedCertificate, cert);
        }
    }
}
