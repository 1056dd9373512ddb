using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.X509
{
    public abstract partial class X50XCertificate : Security.X509.ToBeSigned, Security.Interfaces.IX509Certificate
    {
        /// <summary>
        /// Certificate abstraction layered on ToBeSigned; concrete instances come from Load and
        /// Create as CapiCertificate.
        /// </summary>
        public abstract object Algorithm { get; }

        /// <summary>
        /// This must be UPN format name.
        /// </summary>
        public abstract string Name { get; }

        public abstract byte[] CertificateID { get; }

        public abstract AsymmetricAlgorithm PrivateKey { get; }

        /// <summary>
        /// UPN and QualifiedName both alias Name, so all three return the same value.
        /// </summary>
        public string UPN => Name;
        public string QualifiedName => Name;

        /// <summary>
        /// Returns the native <see cref="X509Certificate2"/> instance.
        /// </summary>
        public abstract X509Certificate2 Native { get; }

        public abstract string CertHashString { get; }
        public abstract bool IsValid { get; }
        public abstract bool IsSelfSigned { get; }
        public abstract void SetPrivateKey(AsymmetricAlgorithm alg);

        /// <summary>
        /// Get the certificate binary content.
        /// </summary>
        /// <returns>The binary content of the certificate.</returns>
        public byte[] GetBytes() => Native.RawData;

        /// <summary>
        /// Returns the native object.
        /// </summary>
        public virtual object NativeObject => Native;

        /// <summary>
        /// The display name of the certificate.
        /// </summary>
        public virtual string DisplayName => Name;

        /// <summary>
        /// The type of the certificate.
        /// </summary>
        public virtual object Kind => null;

        #region Construction

        /// <summary>
        /// Load an certificate from a byte array.
        /// </summary>
        /// <param name="data"></param>
        public static X50XCertificate Load(byte[] data)
        {
            return new CapiCertificate(data);
        }

        /// <summary>
        /// Create a certificate from either <see cref="X509Certificate2"/>.
        /// </summary>
        /// <param name="obj">Must be a <see cref="X509Certificate2"/> instance.</param>
        /// <returns>The created instance.</returns>
        public static X50XCertificate Create(object obj)
        {
            // Only X509Certificate2 is accepted; anything else, null included, throws
            // ArgumentException.
            if (obj is X509Certificate2 native)
            {
                return new CapiCertificate(native);
            }
            throw new ArgumentException("E4279-05: no way to create [Certificate] from [" + obj + "].");
        }

        #endregion
    }
}
