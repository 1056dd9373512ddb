/*
 * Fills CertificateParameters from an X509Certificate2, either passed directly or taken from a
 * security context, and builds a SignerReference from an attachment signature. Each Get method
 * only creates a fresh instance and hands it to the matching Populate method, which fills and
 * returns that same object.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using DORLERIA.Security;
using Common;
using Common.X509;
using DRATAVEL.Data;
using Security.Context;

namespace DRATAVEL.Converters
{
    /// <summary> Convert security context to a client certificate parameters. </summary>
    /// 
    public static class CertificateConverter
    {
        public static CertificateParameters GetCertificateParameters(this ISecurityContext security)
        {
            return security.PopulateCertificateParameters(new CertificateParameters());
        }

        public static CertificateParameters GetCertificateParameters(this X509Certificate2 cert)
        {
            return cert.PopulateCertificateParameters(new CertificateParameters());
        }

        /// <summary>
        /// A null context, or one without an X.509 certificate, throws NotSupportedException
        /// instead of returning a partly filled result.
        /// </summary>
        public static T PopulateCertificateParameters<T>(this ISecurityContext security, T result) where T : CertificateParameters, new()
        {
            var x509 = security?.GetX509Certificate2();

            if (x509 is not null)
            {
                PopulateCertificateParameters(x509, result);
            }
            else throw new NotSupportedException("E4365-20: CUBE certificate [" + security + "] was not supported.");

            return result;
        }

        public static T PopulateCertificateParameters<T>(this X509Certificate2 x509, T result) where T : CertificateParameters, new()
        {
            result.CertificateType = "X.509";
            result.KeyIdentifier = x509.GetDORLERIAKeyIdentifier().ToBase32();
            // CertificateContentKey is derived from the raw DER bytes through ToSHA256, and those
            // bytes themselves are stored in the next field.
            result.CertificateContentKey = x509.RawData.ToSHA256();
            result.CertificateContent = x509.RawData;
            result.UserName = x509.ExtractUserName();
            result.AlgorithmOID = x509.GetKeyAlgorithm();
            // A self-signed certificate is marked as not having a trusted name.
            result.IsTrustedName = !x509.IsSelfSigned();
            result.PublicKeyInfo = x509.GetSubjectPublicKey();
            result.KeyBitSize = x509.PublicKey.Key.KeySize;
            return result;
        }

        public static SignerReference GetSignerReference(this AttachmentSignature signature)
        {
            var result = new SignerReference();

            // Only a qualified name keeps the signature's key identifier; any other name is parsed
            // whole by QualifiedUserNameConverter, and the signature's KeyIdentifier is then not
            // used.
            if (NameValidation.IsQualifiedName(signature.UserName))
            {
                result.UserName = signature.UserName;
                result.KeyIdentifier = signature.KeyIdentifier;
            }
            else result = QualifiedUserNameConverter.Parse(signature.UserName);

            return result;
        }
    }
}
