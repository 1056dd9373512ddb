using System.Security.Cryptography.X509Certificates;
using DRATAVEL.Security;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// The client certificate a contingent client authenticates and signs with.
    /// </summary>
    public interface IClientSecurityContext
    {
        /// <summary>
        /// Gets the qualified user name of the certificate.
        /// </summary>
        string UserName { get; }
        /// <summary>
        /// Gets the key identifier of the certificate.
        /// </summary>
        string KeyIdentifier { get; }
        /// <summary>
        /// Gets the signer of attachments.
        /// </summary>
        IAttachmentSigner AttachmentSigner { get; }
        /// <summary>
        /// Returns the client certificate.
        /// </summary>
        X509Certificate2 GetCertificate();
    }
}
