/*
 * Local principal built around one valid certificate and a service provider standing in for its
 * key store. It exposes the certificate's identity, answers GetService from itself, the
 * certificate, an encryption helper or the store, in that order, and creates ECAP protocol clients
 * and servers over itself. Signing and verification use the store's DSA signer and pack a
 * signature as r followed by s. Name trust comes from a set of root key IDs added by
 * GrantNameTrust and checked against the first key of a chain. Loading or installing a certificate
 * yields a new principal over the same store.
 */
using System;
using System.Collections.Generic;
using Common;
using Security.Certificates;
using Security.ECAP;
using Security.Interfaces.Certificates;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using Security.Principals;

namespace Security.Principals
{
    internal class StandalonePrincipal: ISecurityPrincipal, IPrincipalCertificates, ISecurityProtocolFactory, IPrincipalSigner, IPrincipalNameTrust, ICertificateNameTrustProvider
    {
        private readonly IServiceProvider _store;
        private readonly ICertificate _certificate;
        /// <summary>
        /// Root key IDs granted name trust; the ByteArrayComparer decides equality instead of array
        /// reference identity.
        /// </summary>
        private readonly HashSet<byte[]> _nameroots;

        public string KeyID => _certificate.KeyID;

        public byte[] GetEncodedCertificate() => throw new NotImplementedException();

        public string Name => _certificate.QualifiedName;

        public bool IsTrustedName => false;

        public bool HasPrivateKey => _certificate.GetPublicKey().HasPrivate;

        public ICertificate Certificate => _certificate;

        public StandalonePrincipal(IServiceProvider store, ICertificate certificate)
        {
            if (store == null)
                throw new ArgumentNullException(nameof(store));

            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));

            // Only certificates reporting IsValid are accepted, so every instance holds a valid
            // certificate from construction on.
            if (!certificate.IsValid)
            {
                throw new ArgumentException($"E4649-07: certificate specified for principal is invalid.");
            }
            
            _store = store;
            _certificate = certificate;
            _nameroots = new HashSet<byte[]>(new ByteArrayComparer());
        }

        public override string ToString()
        {
            return Name;
        }

        public object GetProperty(string name)
        {
            throw new NotImplementedException();
        }

        public object GetService(Type stype)
        {
            // The principal is tried first, so a type implemented by both the principal and its
            // certificate resolves to the principal.
            if (stype.IsAssignableFrom(GetType()))
            {
                return this;
            }
            else if (stype.IsAssignableFrom(_certificate.GetType()))
            {
                return _certificate;
            }
            else if (stype == typeof(Security.Interfaces.Principals.IPrincipalEncryption))
            {
                // A new HCDProtection over the certificate's public key is created on every
                // request; nothing is cached.
                return new HCDProtection(this, _certificate.GetPublicKey());
            }
            else
            {
                // Any other service request falls through to the store, which decides whether the
                // request is supported.
                return _store.GetService(stype);
            }
        }

        public ISecurityPrincipal LoadCertificate(byte[] encoded, object context)
        {
            ICertificate c = CertificateFactory.LoadCertificate(encoded);
            // The new certificate is validated against this principal before it is wrapped in a
            // principal that shares this store.
            c.Validate(this);
            return new StandalonePrincipal(_store, c);
        }

        public ISecurityPrincipal InstallCertificate(byte[] certdata, Key alpha, byte[] s)
        {
            KeyStoreCertificateInstaller installer = new KeyStoreCertificateInstaller();
            ICertificate c = installer.InstallCertificate(this, certdata, alpha, s);
            return new StandalonePrincipal(_store, c);
        }

        public ICertificate ValidateCertificate(ICertificate c)
        {
            throw new NotImplementedException();
        }

        public byte[] CalculateDSASignature(byte[] m)
        {
            _store.GetService<IDSASigner>().DSASign(m, _certificate.GetPublicKey(), out byte[] r, out byte[] s);
            // The signature is r immediately followed by s; the verify methods split it back at
            // the midpoint.
            return ByteArrayExtensions.Concat(r, s);
        }

        public byte[] CalculateDSASignature(byte[] m, Key signer)
        {
            _store.GetService<IDSASigner>().DSASign(m, signer, out byte[] r, out byte[] s);
            return ByteArrayExtensions.Concat(r, s);
        }

        public bool VerifyDSASignature(byte[] m, byte[] verifydata)
        {
            return VerifyDSASignature(m, _certificate.GetPublicKey(), verifydata);
        }

        public bool VerifyDSASignature(byte[] m, Key signer, byte[] verifydata)
        {
            // The signature is cut in two equal halves: a 64-byte value gives r from bytes 0 to 31
            // and s from bytes 32 to 63.
            int l = verifydata.Length / 2;
            byte[] r = new byte[l];
            byte[] s = new byte[l];
            Array.Copy(verifydata, 0, r, 0, l);
            Array.Copy(verifydata, l, s, 0, l);
            bool valid = _store.GetService<IDSASigner>().DSAVerify(m, signer, r, s);
            
            // A failed verification is logged as a warning and reported by returning false rather
            // than by throwing.
            if (!valid)
            {
                Log.CreateWarning()
                    .WithEventCode(this, nameof(VerifyDSASignature))
                    .WithHeader($"signature validation error.")
                    .Submit();
            }

            return valid;
        }

        public ISecurityProtocolTerminal CreateClient()
        {
            return new ECAProtocolFactory().CreateClient(this, 0);
        }

        public ISecurityProtocolTerminal CreateServer()
        {
            return new ECAProtocolFactory().CreateServer(this);
        }

        public void GrantNameTrust(Key rootkey)
        {
            // Only the key's ID is stored, so a later key with an equal ID counts as the same
            // trusted root.
            _nameroots.Add(rootkey.ID);
        }

        public void RevokeNameTrust(Key rootkey)
        {
            throw new NotImplementedException();
        }

        bool ICertificateNameTrustProvider.IsTrustedName(ICertificate certificate, Key[] keychain)
        {
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));

            // An empty chain is rejected like a null one, because the decision below needs its
            // first element.
            if (keychain == null || keychain.Length== 0)
                throw new ArgumentNullException(nameof(keychain));

            // Trust depends only on the first key of the chain being a granted root; the
            // certificate is not consulted beyond the null check.
            return _nameroots.Contains(keychain[0].ID);
        }
    }
}
