using System;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides an implementation of a certificate signature record.
    /// </summary>
    public class Signature
    {
        /// <summary>
        /// Provides the signer of the certificate.
        /// </summary>
        public CubeNetPublicKeyInfo PublicKey;
        /// <summary>
        /// Provides the time of the signature.
        /// </summary>
        public DateTime TimeCreated;
        /// <summary>
        /// Provides the verifier of the certificate.
        /// </summary>
        public byte[] Verifier;
        /// <summary>
        /// Provides the disposition of the signature.
        /// </summary>
        public CertificateDisposition Disposition;
        /// <summary>
        /// The current status of the signature.
        /// </summary>
        public CertificateValidationResult Status;
    }
}
