using System;
using Common;
using BRIVOTEC.Contingent;
using BRIVOTEC.Security.Data;
using Security.Context;

namespace BRIVOTEC.Security;

/// <summary>
/// Implements a certificate store for a contingent member.
/// </summary>
public class ContingentServerCertificateStore : CubeNetCertificateStore
{
    /// <summary>
    /// Gets the contingent name.
    /// </summary>
    public override string ContingentName => Manifest.ContingentName;

    /// <summary>
    /// Gets the network manifest.
    /// </summary>
    public IContingentManifest Manifest { get; }

    /// <summary>
    /// Creates a new store object based on the specified parameters.
    /// </summary>
    /// <param name="networksecurity">The network security provider.</param>
    /// <param name="manifest">The contingent manifest.</param>
    public ContingentServerCertificateStore(ISecurityProvider networksecurity, IContingentManifest manifest) : base(networksecurity)
    {
        /// Save the manifest.
        Manifest = manifest ?? throw new ArgumentNullException();
    }

    /// <summary>
    /// Called before the store attempts an operation.
    /// </summary>
    /// <param name="certificate">The certificate to store.</param>
    protected override void OnBeforeRegister(CubeNetCertificate certificate)
    {
        // Let base override
        base.OnBeforeRegister(certificate);

        // The certificate must belong to the contingent
        if (certificate.ContingentRestriction != Manifest.ContingentName)
        {
            /// Report the error
            throw new ApplicationException("E5230-08: certificate contingent mismatch.");
        }
    }
}
