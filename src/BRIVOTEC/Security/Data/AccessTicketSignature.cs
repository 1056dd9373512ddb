using System;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides an encapsulation of an access ticket signature record.
    /// </summary>
    public class AccessTicketSignature
    {
        /// <summary>
        /// Provides the raw key identifier.
        /// </summary>
        public byte[] KeyIdentifier;
        /// <summary>
        /// Provides the type of signature.
        /// </summary>
        public int SignatureType;
        /// <summary>
        /// Provides the signing time.
        /// </summary>
        public DateTime SignatureTime;
        /// <summary>
        /// Provides the raw signature data.
        /// </summary>
        public byte[] VerifyData;
        /// <summary>
        /// Provides the signer certificate.
        /// </summary>
        public byte[] SignerCertificate;
    }
}
