using System;
using System.Collections.Generic;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;
using Communication.Server.HTTP.Data;
using DORLERIA.Security;
using ISecurityContext = Security.Context.ISecurityContext;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using Common;

namespace BRIVOTEC.Security;

/// <summary>
/// A service-side object for managing client certificates.
/// </summary>
internal class ContingentClientCertificateStore : IClientCertificateManager, IRepositoryCertificateCache
{
    /// <summary>
    /// Indexes the client certificates by content ID.
    /// </summary>
    private readonly Dictionary<byte[], ISecurityContext>  _certmap;

    /// <summary>
    /// Creates a new certificate store based on the input network security.
    /// </summary>
    public ContingentClientCertificateStore()
    {
        /// Create the certificate map
        _certmap = new Dictionary<byte[], ISecurityContext>(ByteArrayComparer.Instance);

        /// Create the protection service.
        Protection = new PfxProtectionService();
    }

    /// <summary>
    /// Gets the protection service. Warning: this property is for internal node use only.
    /// </summary>
    private IAONProtectionService Protection { get; }

    /// <summary>
    /// Looks up a security context based on a content identifier.
    /// </summary>
    /// <param name="contentkey">The content key of the security object.</param>
    /// <param name="factory">Creates the certificate when no context is cached.</param>
    /// <returns>The certificate object.</returns>
    public ISecurityContext LookupContext(byte[] contentkey, Func<X509Certificate2> factory)
    {
        /// The credential.
        ISecurityContext context;

        /// Synchronize the map.
        lock (_certmap)
        {
            // Attempt to find an existing object.
            if (!_certmap.TryGetValue(contentkey, out context))
            {
                // Open
                context = Protection.OpenCredential(factory());

                /// Stor eth e context
                _certmap.Add(contentkey, context);
            }
        }

        /// Return the certificate.
        return context;
    }

    /// <summary>
    /// Vlaidates the client certificate for contingent membership
    /// </summary>
    /// <param name="p">The client certificate information</param>
    /// <returns>The validation result.</returns>
    /// <exception cref="NotSupportedException">Always; the method is not available on this object.</exception>
    public CertificateValidationResult ValidateCertificate(CertificateValidationParameters p)
    {
        /// Cannot use this method
        throw new NotSupportedException();
    }
}
