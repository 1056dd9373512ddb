using Security.Interfaces.Certificates;
using Security.X500;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.Interfaces
{
    // wrapper for useful structures related to generic x509 certificates.
    public interface IX509Certificate : ICertificate, IServiceProvider
    {
        /// <summary>
        /// The parsed issuer name, compared with Subject to test for a self issued certificate.
        /// </summary>
        DistinguishedName Issuer { get; }
        DistinguishedName Subject { get; }

        // get a native structure (possibly internally disposable, caller should not dispose).
        X509Certificate2 Native { get; }
    }
}
