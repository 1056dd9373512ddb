using Common;
using Cube.Converters;
using Cube.Interface.Certificates;
using Security.Interfaces.Principals;
using System;

namespace Cube.Security
{
    /// <summary>
    /// Validates signatures around node service data.
    /// </summary>
    public class ServiceCertificateSignatureValidator
    {
        /// <summary>
        /// External signer principal resolver.
        /// </summary>
        protected Func<string, IPrincipalSigner> KeyResolver { get; }

        /// <summary>
        /// Node service certificate data serializer.
        /// </summary>
        protected ServiceCertificateSerializer Serializer = new ServiceCertificateSerializer();

        /// <summary>
        /// Initializes signature validator instance.
        /// </summary>
        /// <param name="keyresolver">Delegate to principal key resolver.</param>
        public ServiceCertificateSignatureValidator(Func<string, IPrincipalSigner> keyresolver)
        {
            KeyResolver = keyresolver;
        }

        /// <summary>
        /// Validates node certificate to be internally consistent.
        /// </summary>
        /// <param name="lna">Layer network address to certify.</param>
        /// <param name="contingent">Cluster identity to certify.</param>
        /// <param name="servicekey">Service key to certify.</param>
        /// <param name="certificate">Certificate to validate.</param>
        public void ValidateNodeCertificate(byte[] lna, string contingent, string servicekey, INodeServiceCertificate certificate)
        {
            // The argument order differs from the overload it calls: lna comes first here,
            // contingent first there.
            ValidateNodeCertificate(contingent, lna, servicekey, certificate.ServiceLevel, certificate.IssuedTime, certificate.CertificateData);
        }

        /// <summary>
        /// Validates node certificate to be internally consistent.
        /// </summary>
        /// <param name="contingent">Cluster identity to certify.</param>
        /// <param name="lna">Layer network address to certify.</param>
        /// <param name="servicekey">Service key to certify.</param>
        /// <param name="level">Service level of certificate.</param>
        /// <param name="issued">Issue time of certificate.</param>
        /// <param name="certdata">Node service certificate data to validate.</param>
        public void ValidateNodeCertificate(string contingent, byte[] lna, string servicekey, NodeServiceLevel level, DateTime issued, byte[] certdata)
        {
            if (certdata == null) { 
                throw new ArgumentException("E3740-05: service certificate-data required."); 
            }

            // This must match the derivation used in SignNodeCertificate, or every signature check
            // fails.
            var skeyid = IdentifierDerivations.DeriveContingentServiceIdentifier(contingent, lna, servicekey).ToSHA256();
            // The signer key id comes from the certificate data itself, and the resolver decides
            // which key it maps to.
            var signature = Serializer.DecodeCertificateData(certdata, out var signed);
            var np = new NodeCertificateParameters() {
                SignerKeyID = signed,
                ServiceIdentifier = skeyid,
                ServiceLevel = (int)level,
                IssuedTime = issued
            };
            ValidateNodeCertificate(np, signed, signature);
        }

        /// <summary>
        /// Verifies node service signature.
        /// </summary>
        /// <param name="np">Node certificate parameters to verify.</param>
        /// <param name="keyid">Keyid of signing principal.</param>
        /// <param name="signature">Node certificate signature data.</param>
        public void ValidateNodeCertificate(NodeCertificateParameters np, string keyid, byte[] signature)
        {
            var tbs = Serializer.EncodeToBeSigned(np);
            // The resolver's result is used directly; a resolver that returns null makes this
            // throw NullReferenceException.
            var signer = KeyResolver(keyid);
            // Any mismatch in lna, contingent, servicekey, level or issue time changes the
            // to-be-signed bytes and fails verification.
            if (!signer.VerifyDSASignature(tbs, signature)) { 
                throw new ApplicationException("R3735-05: TODO: ValidateNodeCertificate failed!"); 
            }
        }
    }
}
