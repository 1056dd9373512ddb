using Common;
using System.Linq;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides an implementation of a CubeNet certificate.
    /// </summary>
    public sealed class CubeNetCertificate
    {
        /// <summary>
        /// Provides the disposition of the certificate.
        /// </summary>
        public CertificateDisposition Disposition;
        /// <summary>
        /// Provides the subject of the request.
        /// </summary>
        public Subject Subject;
        /// <summary>
        /// Provides the signatures applied to the certificate.
        /// </summary>
        public Signature[] Signatures;
        /// <summary>
        /// Provides the contingent restriction put upon the certificate.
        /// </summary>
        public string ContingentRestriction;

        /// <summary>
        /// Provides a present-only string.
        /// </summary>
        /// <returns>Returns the present string.</returns>
        public override string ToString()
        {
            // Throws when Subject is null, unlike the debug string below.
            return $"CNCERT({string.Join(":",Subject.NetworkName,Subject.PublicKey,Disposition)})";
        }

        /// <summary>
        /// Provides status information about the certificate.
        /// </summary>
        /// <returns>Returns the certificate state.</returns>
        public string ToDebugString()
        {
            // A signature without its own key is shown with the subject's key, as a
            // self-signature.
            return $"{Subject?.ToString()} $ ({Signatures?.Select(s => (s.PublicKey??Subject.PublicKey).KeyIdentifier?.To7String()).ToSeparatorList()})";
        }
    }
}
