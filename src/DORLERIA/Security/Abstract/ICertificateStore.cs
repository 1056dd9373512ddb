using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Abstract
{
    /// <summary>
    /// FindIssuers returns candidates only, and a returned certificate may not have issued the
    /// target. Verify each link before trusting a chain. Root trust is decided separately through
    /// IsTrustedRoot.
    /// </summary>
    public interface ICertificateStore
    {
        /// <summary>
        /// <para>Locates intermediate certificates that potentially
        /// have issued the target certificate.</para>
        /// </summary>
        /// <param name="cert">The orgin certificate in question.</param>
        /// <returns>An enumeration of intermediate certificates in the store that
        /// may have issued the specified certificate.</returns>
        IEnumerable<X509Certificate2> FindIssuers(X509Certificate2 cert);

        /// <summary>
        /// <para>A value that indicates the specified certificate is present in the
        /// store as a trusted root certificate.</para>
        /// </summary>
        /// <param name="cert">The queried certificate.</param>
        /// <returns>true if the certificate is trusted; false if not.</returns>
        bool IsTrustedRoot(X509Certificate2 cert);
    }
}
