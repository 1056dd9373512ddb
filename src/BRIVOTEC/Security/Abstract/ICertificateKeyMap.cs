using System.Security.Cryptography.X509Certificates;

namespace BRIVOTEC.Security.Abstract
{
    /// <summary>
    /// Maps key identifiers to the certificates holding them.
    /// </summary>
    public interface ICertificateKeyMap
    {
        /// <summary>
        /// Insert a certificate into the map.
        /// </summary>
        /// <returns>Returns whether or not the certificate was inserted.</returns>
        bool Insert(X509Certificate2 cert);
        /// <summary>
        /// Lookup a certificate from the map.
        /// </summary>
        /// <returns>Returns the matching certificate, if found.</returns>
        X509Certificate2 Lookup(string keyid);
    }
}
