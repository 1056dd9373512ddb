/*
 * Wraps an encoded public key or X.509 certificate and derives two values on first use: a Base32
 * key identifier from a SHA-1 hash and, for the certificate format only, an X509Certificate2
 * object.
 */
using Common;
using Serialization.BER;
using System;
using System.Security.Cryptography.X509Certificates;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides an abstraction for src of public keys.
    /// </summary>
    public class RawPublicKeyInfo :
        CubeNetPublicKeyInfo
    {
        public override X509Certificate2 KeyCertificate => _cert.Value;
        public override string KeyIdentifier => _keyidentifier.Value;
        public override byte[] Encoded { get; }
        public override CubeNetKeyFormat Format { get; }

        public RawPublicKeyInfo(byte[] encoded, CubeNetKeyFormat format = CubeNetKeyFormat.SubjectPublicKey)
        {
            // A null encoding is rejected at once because both lazy values read it.
            Encoded = encoded ?? throw new ArgumentNullException(nameof(encoded));
            Format = format;
            _keyidentifier = new Lazy<string>(ValidateKeyIdentifier);
            _cert = new Lazy<X509Certificate2>(ValidateKeyCertificate);
        }

        private readonly Lazy<string> _keyidentifier;
        private readonly Lazy<X509Certificate2> _cert;

        private string ValidateKeyIdentifier()
        {
            string result;
            switch (Format)
            {
                case CubeNetKeyFormat.SubjectPublicKey:
                    result = Encoded.ToSHA1().ToBase32();
                    break;
                case CubeNetKeyFormat.X509EncodedCertificate:
                    // In a certificate with an explicit version field, element 6 of the
                    // to-be-signed part is the subject public key info, so the identifier hashes
                    // the same kind of bytes as in the raw key case.
                    result = BERNode.Parse(Encoded).Nodes[0].Nodes[6].GetOuterBytes().ToSHA1().ToBase32();
                    break;
                // Any other format falls back to hashing the whole encoding.
                default:
                    result = Encoded.ToSHA1().ToBase32();
                    break;
            }
            return result;
        }

        private X509Certificate2 ValidateKeyCertificate()
        {
            return CubeNetKeyFormat.X509EncodedCertificate == Format ? new X509Certificate2(Encoded) : null;
        }

        public override string ToString() => $"{GetType().Name}({KeyIdentifier.To7String()},{Format.ToString().Substring(0, 1)})";
    }
}
