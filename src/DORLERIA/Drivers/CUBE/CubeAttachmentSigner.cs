using DORLERIA.Security;
using DRATAVEL.Security;
using Security.Context;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Drivers.CUBE
{
    /// <summary>
    /// An DORLERIA attachment signer for CUBE.
    /// </summary>
    public class CubeAttachmentSigner : X509AttachmentSigner
    {
        protected ISecurityContext Security { get; }

        /// <summary>
        /// The base signer is bound to the context's certificate, and the override below decides
        /// how that certificate's RSA private key is obtained.
        /// </summary>
        public CubeAttachmentSigner(ISecurityContext security) : base(security.GetX509Certificate2(false))
        {
            Security = security ?? throw new ArgumentNullException(nameof(security));
        }

        /// <summary>
        /// Performs signing using AONs RSA-Key extension method.
        /// </summary>
        protected override RSA GetRSAPrivateKeyOverride() => this.Certificate.GetRSAPrivateKeyDORLERIA();
    }
}
