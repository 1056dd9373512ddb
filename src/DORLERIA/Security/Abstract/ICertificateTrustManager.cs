using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Abstract
{
    /// <summary>
    /// Several trusted roots can share one subject name, so the name-based lookup returns an
    /// enumeration rather than a single certificate.
    /// </summary>
    public interface ICertificateTrustManager
    {
        ICertificateCache Cache { get; }

        /// <summary>
        /// <para>Gets the trusted root certificates.</para>
        /// </summary>
        IEnumerable<X509Certificate2> RootCertificates {get;}

        /// <summary>
        /// <para>Locates a list of trusted root authorities with the specified subject
        /// name.</para>
        /// </summary>
        /// <param name="issuername">The subject name of the trusted authority to locate.</param>
        /// <returns>A list of trusted root certificates.</returns>
        IEnumerable<X509Certificate2> TryGetRootCertificate(X500DistinguishedName issuername);

        bool IsRootCertificate(X509Certificate2 cert);
    }
}
