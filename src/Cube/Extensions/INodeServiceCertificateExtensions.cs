using System;
using Cube.Interface.Certificates;

namespace Cube.Extensions
{
    /* ---------------------------------------------------------------------- */
    ///
    /// INodeServiceCertificateExtensions
    ///
    /// <summary>
    /// Extends INodeServiceCertificate.
    /// </summary>
    ///
    /* ---------------------------------------------------------------------- */
    public static class INodeServiceCertificateExtensions
    {
        /* ------------------------------------------------------------------ */
        ///
        /// IsValid
        ///
        /// <summary>
        /// Gets the value indicating whether the specified certificate is
        /// valid.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool IsValid(this INodeServiceCertificate certificate)
            => default(DateTime) < certificate.ValidatedTime;
    }
}
