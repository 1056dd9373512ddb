/*
 * Wraps a client certificate that must carry a private key, derives a qualified user name and a
 * base32 key identifier from it at construction, and creates the attachment signer only when that
 * signer is first requested.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Security;
using DRATAVEL.Security;
using Common;
using BRIVOTEC.Diagnostics;

namespace BRIVOTEC.Consensus.Client
{
    public class ClientSecurityContext : IClientSecurityContext
    {
        public string UserName { get; }
        public string KeyIdentifier { get; }

        public IAttachmentSigner AttachmentSigner => _attachmentsigner.Value;

        public ClientSecurityContext(X509Certificate2 cert)
        {
            _cert = cert ?? throw new ArgumentNullException(nameof(cert));

            DebugVerifier.Assert(cert.HasPrivateKey);

            UserName = CubeNetSecurityConverter.GetQualifiedUserName(_cert);
            KeyIdentifier = CubeNetSecurityConverter.GetKeyIdentifier(_cert).ToBase32();
            // Lazy delays creating the X509AttachmentSigner until AttachmentSigner is first read,
            // then hands back that same signer on every later read.
            _attachmentsigner = new(ValidateAttachmentSigner );
        }

        private IAttachmentSigner ValidateAttachmentSigner()
        {
            return new X509AttachmentSigner(_cert);
        }

        public X509Certificate2 GetCertificate() => _cert;

        private readonly X509Certificate2 _cert;
        private readonly Lazy<IAttachmentSigner> _attachmentsigner;
    }
}
