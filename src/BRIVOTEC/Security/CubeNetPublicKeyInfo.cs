/*
 * Describes a public key in an abstract way. Each subclass must supply the encoded bytes, the
 * format, a certificate and an identifier.
 */
#region BRIVOTEC.Common/CubePublicKeyInfo.cs
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Common;

namespace BRIVOTEC.Security
{
    [ObjectDebugCompact]
    public abstract class CubeNetPublicKeyInfo
    {
        /// <summary>
        /// Subclasses that hold a private key must override this, and also KeyObject, which
        /// otherwise returns null.
        /// </summary>
        public virtual bool HasPrivateKey => false;
        public virtual AsymmetricAlgorithm KeyObject => null;
        public abstract byte[] Encoded { get; }
        public abstract CubeNetKeyFormat Format { get; }
        public abstract X509Certificate2 KeyCertificate { get; }
        public abstract string KeyIdentifier { get; }
    }
}
#endregion
