/*
 * Converts between certificates, RSA parameters and the BER encodings used for CUBE keys.
 * GetSubjectPublicKeyInfo and GetKeyIdentifier both walk the parsed certificate to tbsCertificate
 * and take its seventh field. In an X.509 v3 layout (version, serial, signature algorithm, issuer,
 * validity, subject, key), that field is the SubjectPublicKeyInfo. The key identifier is the SHA-1
 * of that field's encoded bytes.
 */
using BRIVOTEC.Security.Exceptions;
using Serialization.BER;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;

namespace BRIVOTEC.Security.Converters
{
    public static class CubeNetSecurityConverter
    {
        /// <summary>
        /// The RSA encryption OID written with spaces instead of dots; it tags keys built by
        /// EncodeRSAParametersPublicKey.
        /// </summary>
        public static readonly ObjectIdentifier id_RSA = ObjectIdentifier
            .Parse("1 2 840 113549 1 1 1");

        public static byte[] GetSubjectPublicKeyInfo(X509Certificate2 certificate)
        {
            byte[] result;
            // (GetRawCertData works differently in Core2.2.)
            var cert = BERNode.Parse(certificate.GetRawCertData());
            var tbs = cert.Nodes[0];
            var spk = tbs.Nodes[6];
            result = spk.GetOuterBytes();
            return result;
        }

        /// <summary>
        ///     Encode RSA parameters as an X.509 SubjectPublicKeyInfo
        /// </summary>
        public static byte[] EncodeRSAParametersPublicKey(RSAParameters argument)
        {
            // Produces SEQUENCE { SEQUENCE { rsa OID, NULL }, BIT STRING { SEQUENCE { modulus,
            // exponent } } }, the standard SubjectPublicKeyInfo layout for RSA.
            BERNode result, subject, wrapped;

            // build core SEQ :: {INT INT} 
            var content = BERNode.CreateSequence(
                BERNode.CreateUnsignedInteger(argument.Modulus),
                BERNode.CreateUnsignedInteger(argument.Exponent));

            // wrap PublicKeyInfo
            subject = BERNode.CreateSequence(
                BERNode.CreateObjectIdentifier(id_RSA),
                new BERNode(UniversalTags.NULL));

            wrapped = BERNode.CreateBitString(content.GetOuterBytes());

            result = BERNode.CreateSequence(subject, wrapped);

            // return encoded bytes
            return result.GetOuterBytes();
        }

        /// <summary>
        ///     Parse RSA parameters from CUBE public-key encoding.
        /// </summary>
        public static RSAParameters DecodeRSAParametersPublicKey(byte[] argument)
        {
            // @E2710-31
            RSAParameters result = default(RSAParameters);
            // Expects the bare two-integer sequence, modulus then exponent, not the
            // SubjectPublicKeyInfo wrapper that EncodeRSAParametersPublicKey returns.
            BERNode node = BERNode.Parse(argument);
            result.Modulus = node.Nodes[0].GetUnsignedInteger();
            result.Exponent = node.Nodes[1].GetUnsignedInteger();
            return result;
        }

        /// <summary>
        /// Returns the RSA key when present, otherwise DSA. Any other key type, EC included, throws
        /// NotSupportedException, and a certificate without a private key throws
        /// ApplicationException before either is tried.
        /// </summary>
        public static AsymmetricAlgorithm GetPrivateKey(X509Certificate2 cert)
        {
            // :: whatever private key algorithm.
            if (cert == null) throw new ArgumentNullException(nameof(cert));
            if (!cert.HasPrivateKey)
            {
                throw new ApplicationException(
                    "E5121-12: private key unavailable.");
            }

            AsymmetricAlgorithm result; 
            var rsa = cert.GetRSAPrivateKey();
            if (rsa != null) result = rsa;
            else
            {
                var dsa = cert.GetDSAPrivateKey();
                if (dsa != null) result = dsa;
                else throw new NotSupportedException(
                    "E5121-08: algorithm " + cert.GetKeyAlgorithm() + 
                    " was not supported.");
            }
            return result;
        }

        public static byte[] GetKeyIdentifier(X509Certificate2 cert)
        {
            // E4761-15
            // SHA1 of SPK
            byte[] result;
            // Reads RawData where GetSubjectPublicKeyInfo reads GetRawCertData. The resulting hash
            // is what SignTicket stores and what ValidateSignature looks up in base-32 form.
            var tbscert = BERNode.Parse(cert.RawData);
            var tbs = tbscert.Nodes[0];
            var spk = tbs.Nodes[6];
            result = spk.GetOuterBytes().ToSHA1();
            return result;
        }
    }
}
