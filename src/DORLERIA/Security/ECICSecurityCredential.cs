/*
 * Adapts an ECIC certificate and its key store to ISecurityContext. Identity values come from the
 * certificate's UPN and key ID, the certificate identifier is a SHA-256 hash of the certificate
 * bytes, and the principal is built from the store and certificate on first request. Several
 * members return fixed answers: a private key is present, the key is not exportable, the
 * certificate is self-signed and there is no X.509 end certificate. The attribute and format
 * accessors throw NotSupportedException. The constructor is internal, and DeviceCertificateManager
 * creates these objects.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using DORLERIA.Exceptions;
using DORLERIA.Security.Abstract;
using Common;
using Security;
using Security.Context;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;

namespace DORLERIA.Security
{
    /// <summary>
    /// A security context backed by a self-signed ECIC certificate.
    /// </summary>
    public class ECICSecurityCredential : ISecurityContext, IServiceProvider
    {
        readonly Lazy<ISecurityPrincipal> _principal;

        readonly IECICertificate _certificate;

        readonly Lazy<string> _certid;
        readonly IKeyStore _keystore;

        internal ECICSecurityCredential(IKeyStore keystore, IECICertificate certificate)
        {
            _keystore = keystore;

            _certificate = certificate;

            _principal = new Lazy<ISecurityPrincipal>(ValidatePrincipal);
            _certid = new Lazy<string>(ValidateCertificateIdentifier);
        }

        public string UserName
        {
            // Joins the UPN and key ID, for example UPN "dev" and key ID "k1" give "dev/k1".
            get { return _certificate.UPN + "/" + KeyIdentifier; }
        }

        public string DeviceProtectionMethod
        {
            get { return null; }
        }

        public string KeyIdentifier
        {
            get { return _certificate.KeyID; }
        }

        public string CertificateIdentifier
        {
            get { return _certid.Value; }
        }

        public object Certificate
        {
            get { return _certificate; }
        }

        public string CommonName
        {
            get { return _certificate.UPN; }
        }

        public bool HasPrivateKey
        {
            get { return true; }
        }

        public bool IsExportable
        {
            get { return false; }
        }

        public bool IsSelfSigned
        {
            get { return true; }
        }

        public bool IsTrustedName
        {
            get { return false; }
        }

        public ISecurityPrincipal Principal
        {
            get { return _principal.Value; }
        }

        public X509Certificate2 EndCertificate
        {
            // Always null, because the identity is an ECIC certificate rather than an
            // X509Certificate2.
            get { return null; }
        }

        private ISecurityPrincipal ValidatePrincipal()
        {
            return PrincipalFactory.CreateCertificatePrincipal(_keystore, _certificate);
        }

        private string ValidateCertificateIdentifier()
        {
            // Computed once through Lazy and cached for the life of the credential.
            return _certificate.GetBytes().ToSHA256().ToHex();
        }

        public object GetCertificate(string format)
        {
            throw new NotSupportedException();
        }

        public void SetAttribute(string key, object value)
        {
            throw new NotSupportedException();
        }

        public object GetAttribute(string key)
        {
            throw new NotSupportedException();
        }

        object IServiceProvider.GetService(Type stype)
        {
            // Returns this for any type the runtime type can be assigned to, such as
            // ISecurityContext, IServiceProvider or object, and null for anything else.
            return stype.IsAssignableFrom(GetType()) ? this : null;
        }
    }
}
