/*
 * Abstract certificate that joins the ToBeSigned fields with the IX509Certificate surface, leaving
 * key, name, hash and validity to subclasses backed by an X509Certificate2. Load and Create are
 * the factories, and both return a CapiCertificate; interface members such as UPN, QualifiedName
 * and DisplayName simply forward to Name.
 */
using Common;

using Security.Interfaces.Certificates;

using Security.X500;

using Serialization.BER;

using Security.X509;

using System;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


using System.Diagnostics.CodeAnalysis;
using Security.Interfaces;
using System.Linq;

namespace Security.X509
{
    public abstract class X50XCertificate :
        ToBeSigned,
        IX509Certificate
    {
        public abstract object Algorithm { get; }
        public abstract string Name { get; } // subjectname
        public string UPN => Name;
        public string QualifiedName => Name;
        public abstract byte[] CertificateID { get; }

        public virtual object NativeObject => Native;
        public virtual string DisplayName => Name;
        public virtual object Kind => null;

        public abstract System.Security.Cryptography.AsymmetricAlgorithm PrivateKey { get; }
        public abstract System.Security.Cryptography.X509Certificates.X509Certificate2 Native { get; }

        public abstract string CertHashString { get; }

        public abstract bool IsValid { get; }
        public abstract bool IsSelfSigned { get; }

        public static X50XCertificate Load(byte[] data) => new CapiCertificate(data);

        /// <summary>
        /// Only an X509Certificate2 is accepted; any other object, or null, raises
        /// ArgumentException, and a null shows as empty brackets in the message.
        /// </summary>
        public static X50XCertificate Create(object obj)
        {
            X50XCertificate xc;

            if (obj is System.Security.Cryptography.X509Certificates.X509Certificate2 x)
            {
                xc = new CapiCertificate(x);
            }
            else
            {
                throw new ArgumentException($"E4279-05: no way to create [Certificate] from [{(obj != null ? obj.ToString() : null)}].");
            }

            return xc;
        }

        public abstract void SetPrivateKey(AsymmetricAlgorithm alg);

        public object GetService(Type serviceType)
        {
            throw new NotImplementedException();
        }

        public Key[] Validate(IServiceProvider principal) =>
            throw new NotImplementedException();

        /// <summary>
        /// Returns the DER bytes of the whole certificate as held by the native object.
        /// </summary>
        public byte[] GetBytes() => Native.RawData;
    }
}
