using Common;
using Cube.Converters;
using Cube.Interface.Certificates;
using Security.Interfaces.Principals;
using System;
using System.IO;

namespace Cube.Security
{
    /// <summary>
    /// Constructs DSA signatures around node service certificate content.
    /// </summary>
    public class ServiceCertificateSignatureFormatter
    {
        /// <summary>
        /// Signer principal.
        /// </summary>
        protected IPrincipalSigner Signer { get; }

        /// <summary>
        /// Service level to ascribe to node.
        /// </summary>
        protected NodeServiceLevel ServiceLevel { get; private set; }

        /// <summary>
        /// Gets the issue time that shall be attributed to service node certificate.
        /// </summary>
        public DateTime IssuedTime { get; private set; }

        /// <summary>
        /// Node service certificate data serializer.
        /// </summary>
        protected ServiceCertificateSerializer Serializer = new();

        /// <summary>
        /// Initializes signature formatter instance.
        /// </summary>
        /// <param name="signer">Principal to sign with.</param>
        public ServiceCertificateSignatureFormatter(IPrincipalSigner signer)
        {
            Signer = signer;
        }

        /// <summary>
        /// Assigns issue time to be encoded into signature.
        /// </summary>
        /// <param name="issued">Issue time to assign.</param>
        /// <returns>Self reference.</returns>
        public ServiceCertificateSignatureFormatter WithIssuedTime(DateTime issued)
        {
            IssuedTime = issued;
            return this;
        }

        /// <summary>
        /// Assigns service level to be encoded into signature.
        /// </summary>
        /// <param name="level">Service level to assign.</param>
        /// <returns>Self reference.</returns>
        public ServiceCertificateSignatureFormatter WithServiceLevel(NodeServiceLevel level)
        {
            ServiceLevel = level;
            return this;
        }

        /// <summary>
        /// Computes node service signature around given arguments.
        /// </summary>
        /// <param name="contingent">Cluster identity to certify.</param>
        /// <param name="lna">Layer network address to certify.</param>
        /// <param name="servicekey">Service key to certify.</param>
        /// <returns>Node certificate.</returns>
        public byte[] SignNodeCertificate(string contingent, byte[] lna, string servicekey)
        {
            // The certified service identifier is the SHA-256 of the identifier derived from
            // contingent, lna and servicekey. The validator must derive it in exactly the same
            // way.
            var key = IdentifierDerivations.DeriveContingentServiceIdentifier(contingent, lna, servicekey).ToSHA256();
            // An unset issue time is filled in once and then kept on the formatter, so later calls
            // on the same instance reuse the same time.
            if (IssuedTime == default) {
                IssuedTime = UniqueTimeSource.GetUniqueTime();
            }

            var np = new NodeCertificateParameters() { 
                SignerKeyID = Signer.KeyID,
                ServiceIdentifier = key,
                ServiceLevel = (int)ServiceLevel, 
                IssuedTime = IssuedTime 
            };
            var certdata = SignNodeCertificate(np);

            Log.CreateDebug()
                .WithHeader("M3735-06: NSC signature computed:")
                .WithData(new { contingent, lna, servicekey }.ToDebugString())
                .WithData(np.ToDebugString())
                .Submit();

            return certdata;
        }

        /// <summary>
        /// Computes node service signature around given arguments.
        /// </summary>
        /// <param name="np">Node certificate parameters to sign.</param>
        /// <returns>Node certificate.</returns>
        public byte[] SignNodeCertificate(NodeCertificateParameters np)
        {
            // Only the key id and signature go into the certificate data. The level, issue time
            // and service identity must be supplied again at validation time to rebuild the same
            // to-be-signed bytes.
            var tbs = Serializer.EncodeToBeSigned(np);
            var sig = Signer.CalculateDSASignature(tbs);
            var certdata = Serializer.EncodeCertificateData(Signer.KeyID, sig);
            
            Log.CreateRestraint().WithHeader("U2508-27: CUBE node service certificate created.").Submit();
            
            return certdata;
        }

        /// <summary>
        /// Computes a node certificate unique identifier from signable components of certificate data.
        /// </summary>
        /// <param name="contingent">Cluster identity of certified node.</param>
        /// <param name="lna">Layered Network Address of certified node.</param>
        /// <param name="servicekey">Service key of certified node.</param>
        /// <param name="level">Service level being certified.</param>
        /// <param name="issued">Issue time of this certificate.</param>
        /// <param name="certdata">Node certificate data.</param>
        /// <returns>Certiticate unique identifier.</returns>
        public static byte[] DeriveCertificateUniqueIdentifier(string contingent, byte[] lna, string servicekey, 
            NodeServiceLevel level, DateTime issued, byte[] certdata)
        {
            // The field order and encodings define the identifier, so reordering or retyping any
            // field changes every derived identifier. The issue time is written as raw ticks.
            using var ms = new MemoryStream();
            ms.WriteString(contingent);
            ms.WriteVarBuffer(lna);
            ms.WriteString(servicekey);
            ms.WriteVarInteger((int)level);
            ms.WriteVarInteger(issued.Ticks);
            ms.WriteVarBuffer(certdata);
            var cui = ms.ToArray().ToSHA256();
            return cui;
        }
    }
}
