using System;

namespace Cube.Interface.Certificates
{
    /* ---------------------------------------------------------------------- */
    ///
    /// TransmittedNodeServiceCertificate
    ///
    /// <summary>
    /// Immutable lightweight certificate class. Is likely to change in future
    /// to only allow immutable data attributes.
    /// </summary>
    ///
    /* ---------------------------------------------------------------------- */
    public class TransmittedNodeServiceCertificate : INodeServiceCertificate
    {
        /* ------------------------------------------------------------------ */
        ///
        /// TransmittedNodeServiceCertificate
        ///
        /// <summary>
        /// Initializes a new instance of the TransmittedNodeServiceCertificate.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public TransmittedNodeServiceCertificate(NodeServiceLevel level,
            byte[] cd, DateTime issuedtime)
        {
            ServiceLevel = level;
            CertificateData = cd;
            // The data array is stored as passed, so a caller that changes it later changes the
            // certificate too.
            IssuedTime = issuedtime;
        }

        /* ------------------------------------------------------------------ */
        ///
        /// ServiceLevel
        ///
        /// <summary>
        /// Gets the service level authorized by this certificate.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public NodeServiceLevel ServiceLevel { get; }

        /* ------------------------------------------------------------------ */
        ///
        /// CertificateData
        ///
        /// <summary>
        /// Gets the encoded data required to verify the authenticity of the
        /// certificate.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public byte[] CertificateData { get; }

        /* ------------------------------------------------------------------ */
        ///
        /// ValidatedTime
        ///
        /// <summary>
        /// NOT VALID: Gets the time the certificate was issued, as a UTC
        /// timestamp.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public DateTime ValidatedTime { get; } = default(DateTime);

        /* ------------------------------------------------------------------ */
        ///
        /// IssuedTime
        ///
        /// <summary>
        /// Gets the time the certificate was issued, as a UTC timestamp.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public DateTime IssuedTime { get; }

        /* ------------------------------------------------------------------ */
        ///
        /// ToString
        ///
        /// <summary>
        /// Gets the current object as a string.
        /// </summary>
        ///
        /// <returns>string representation of current object</returns>
        ///
        /* ------------------------------------------------------------------ */
        public override string ToString() => GetType().Name + "(" + ServiceLevel.ToString() + ")";
    }
}
