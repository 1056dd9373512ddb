using QUASADEX.Identity;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using System;
using QUASADEX.Commands.Identity;
using Common;
using Security;

namespace QUASADEX.Security
{
    /// <summary>
    /// Represents principal PH over another principal PH 
    /// </summary>
    internal class MappedPrincipalHandle : PrincipalHandle
    {
        /// <summary>
        /// All identity data is read from the wrapped principal; this handle keeps no certificate
        /// or key of its own.
        /// </summary>
        private readonly IPrincipalHandle _original;

        /// <summary>
        /// Gets the principal name.
        /// </summary>
        public override string PrimaryName => _original.PrimaryName;

        /// <summary>
        /// Gets the principal's certificate (if available).
        /// </summary>
        public override ICertificate Certificate => ((ISecurityPrincipal)_original).Certificate;

        /// <summary>
        /// Returns true if subject has private key.
        /// </summary>
        public override bool HasPrivateKey => ((ISecurityPrincipal)_original).HasPrivateKey;

        /// <summary>
        /// Returns true if subject is self-signed.
        /// </summary>
        public override bool IsSelfSigned => _original.IsSelfSigned;

        /// <summary>
        /// Gets the keystore of the principal (if available).
        /// </summary>
        public override IKeyStoreHandle KeyStore => _original.KeyStore;

        /// <summary>
        /// Certificate, HasPrivateKey and KeyID cast the wrapped principal to ISecurityPrincipal. A
        /// principal that does not implement it makes these throw InvalidCastException.
        /// </summary>
        public override string KeyID => ((ISecurityPrincipal)_original).KeyID;

        public MappedPrincipalHandle(IExecutionTarget owner, IPrincipalHandle originalprincipal)
            : base(owner)
        {
            _original = originalprincipal ?? throw new ArgumentNullException();

            // _original is assigned first because every override above reads it, and trust
            // analysis already runs here in the constructor.
            AnalyzeCertificateTrust();
        }

        /// <summary>
        /// Gets the identity reference for this principal (relative to local execution target).
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public override IIdentityReference GetIdentityReference(PrincipalReferenceKind kind = PrincipalReferenceKind.Default)
        {
            // Delegated, so the mapped and wrapped principals give the same reference.
            return _original.GetIdentityReference(kind);
        }

        public override Key GetKey() => Certificate.GetPublicKey();

        /// <summary>
        /// Registers the certificate through the command target; the wrapped principal plays no
        /// part.
        /// </summary>
        public override IPrincipalHandle LoadCertificate(IExecutionContext ec, ICertificate argument)
        {
            return ec.Target.ExecuteExtract<IPrincipalHandle>(new IdentityRegisterCommand() { Argument = argument });
        }

        public override byte[] GetEncodedCertificate() => _original.GetEncodedCertificate();
    }
}
