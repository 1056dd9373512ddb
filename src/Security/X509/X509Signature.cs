using System;
using System.Security.Cryptography;
using Security.X509;
using Security.X500;
using Security.Interfaces.Certificates;
using Serialization.BER;
using Security.Converters;
using System.Diagnostics.Contracts;
using Common;

namespace Security.X509
{
    /// <summary>
    /// Cryptographic signing extension for X509 teritary certificates.
    /// </summary>
    /// <remarks>
    /// This implementation is limited to sign certificates only, and sub-certificates, etc in detached mode,
    /// as it is required (only) for certificate chaining.
    /// </remarks>
    public static class X509Signature
    {
        /// <summary>
        /// Sign a ToBeSigned element with a Key, returning an encoded "Certificate" struct (sequence).
        /// </summary>
        /// <remarks>
        /// [R2688-02]
        ///  signatureValue
        /// 
        /// MUST contain a digital signature computed with the key of the CA identified in the signature field in the sequence tbsCertificate. This digital signature
        /// is computed to on the ASN.1 DER encoded tbsCertificate sequence. Before computing the signature, the corresponding signatureValue bits must be set to
        /// zero.
        /// </remarks>
        public static BERNode Sign(this ICanBeSigned cbs, AsymmetricAlgorithm signerkey)
        {
            // Content is parsed and hashed as given, so it must already be DER; the signature
            // covers these exact bytes.
            var tbsdata = cbs.Content;
            var tbs = BERNode.Parse(tbsdata);
            // Formatter and hash name both come from the same SignatureAlgorithm, so they cannot
            // disagree.
            var dsa = new AlgorithmConverter().ConvertToSignatureFormatter(cbs.SignatureAlgorithm);
            var hashName = new AlgorithmConverter().ConvertToHashAlgorithmName(cbs.SignatureAlgorithm);

            dsa.SetKey(signerkey);

            HashAlgorithm ha;

            switch (hashName)
            {
                // Only SHA256 and SHA1 are accepted; any other name throws before a signature is
                // made.
                case "SHA256": ha = SHA256.Create(); break;
                case "SHA1": ha = SHA1.Create(); break;
                default:
                    throw new System.NotSupportedException($"E4578-08: hash algorithm {hashName.Quote()} was not supported.");
            }
            
            var hash = ha.ComputeHash(tbsdata);

            dsa.SetHashAlgorithm(hashName);

            var value = dsa.CreateSignature(hash);

            var sa = new AlgorithmConverter().ConvertToAlgorithmIdentifier(cbs.SignatureAlgorithm);
            var bits = BERNode.CreateBitString(value);


            // Certificate ::= SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue }, in
            // that order.
            var cert = BERNode.CreateSequence(tbs, sa, bits);

            return cert;
        }
    }
}
