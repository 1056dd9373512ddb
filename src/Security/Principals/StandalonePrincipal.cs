/*
 * Principal backed by a validated certificate and a service store. It serves its own interfaces
 * and its certificate before falling back to the store, and passes itself as the provider for
 * certificate validation and installation. Signing and verification use the store's IDSASigner. It
 * also records trusted name root keys that certificates consult when checking names.
 */
using Common;
using Security.Certificates;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using System;
using System.Collections.Generic;

namespace Security.Principals
{
	internal class StandalonePrincipal : ISecurityPrincipal, IServiceProvider, IPrincipalCertificates, ISecurityProtocolFactory,
		ISecurityProtocolClientFactory,
		ISecurityProtocolServerFactory,
		IPrincipalSigner,
		IPrincipalNameTrust,
		ICertificateNameTrustProvider
	{
		/// <summary>
		/// Shared by all instances and created once, on first access to ProtocolFactory.
		/// </summary>
		private static readonly Lazy<IECAProtocolFactory> _protocolfactory = new Lazy<IECAProtocolFactory>(ValidateProtocolFactory);

		private readonly ICertificate _certificate;
		/// <summary>
		/// Key IDs granted by GrantNameTrust; ByteArrayComparer replaces the default reference
		/// equality of arrays as the set's comparer.
		/// </summary>
		private readonly HashSet<byte[]> _nameroots;
		private readonly IServiceProvider _store;

		#region ISecurityPrincipal Members
		public string KeyID
		{
			get { return _certificate.KeyID; }
		}
		#endregion

		public byte[] GetEncodedCertificate()
		{
			throw new NotImplementedException();
		}

		public string Name
		{
			get { return this.Certificate.QualifiedName; }
		}

		public bool IsTrustedName
		{
			get { return false; }
		}

		public bool HasPrivateKey
		{
			get { return this.Certificate.GetPublicKey().HasPrivate; }
		}

		public ICertificate Certificate
		{
			get { return _certificate; }
		}

		public IECAProtocolFactory ProtocolFactory
		{
			get { return _protocolfactory.Value; }
		}

		/// <summary>
		/// Constructs a principal based on store and certificate, performs validation.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		public StandalonePrincipal(IServiceProvider store, ICertificate certificate)
		{
			if (store == null) throw new ArgumentNullException("store");
			if (certificate == null) throw new ArgumentNullException("certificate");

			// Checked after the null checks, so a null certificate raises ArgumentNullException
			// rather than this ArgumentException.
			if (!certificate.IsValid)
			{
				throw new ArgumentException("E4649-07: certificate specified for principal is invalid.");
			}

			_store = store;
			_certificate = certificate;
			_nameroots = new HashSet<byte[]>(new ByteArrayComparer());
		}

		private static IECAProtocolFactory ValidateProtocolFactory()
		{
			return ObjectFactory.CreateInstance<IECAProtocolFactory>();
		}

		public override string ToString()
		{
			return Name;
		}

		#region IServiceProvider Members
		public object GetProperty(string name)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Order matters: the principal's own interfaces win, then the certificate, then a new
		/// HCDProtection on the certificate public key for every request, and only then the store.
		/// </summary>
		public object GetService(Type stype)
		{
			if (stype.IsAssignableFrom(GetType()))
				return this;

			if (stype.IsAssignableFrom(_certificate.GetType()))
				return _certificate;

			if (stype == typeof(IPrincipalEncryption))
				return new HCDProtection(this,_certificate.GetPublicKey());

			return _store.GetService(stype);
		}
		#endregion

		/// <summary>
		/// The certificate is validated with this principal as provider, so lookups come through
		/// GetService. The new principal shares this store, and its constructor rejects an invalid
		/// certificate.
		/// </summary>
		public ISecurityPrincipal LoadCertificate(byte[] encoded, object context)
		{
			var c = CertificateFactory.LoadCertificate(encoded, null);
			// validate the certificate withing this.
			c.Validate(this);
			return new StandalonePrincipal(this._store, c);
		}

		/// <summary>
		/// The installer gets this principal, not the raw store, as its keystore, so its lookups
		/// also go through GetService.
		/// </summary>
		public ISecurityPrincipal InstallCertificate(byte[] certdata, Key alpha, byte[] s)
		{
			var installer = new KeyStoreCertificateInstaller();
			var c = installer.InstallCertificate(this, certdata, alpha, s);
			return new StandalonePrincipal(_store, c);
		}

		public ICertificate ValidateCertificate(ICertificate c)
		{
			throw new NotImplementedException();
		}

        #region IPrincipalSigner Members
        /// <summary>
        /// The result is r followed by s. VerifyDSASignature splits at the midpoint, so it reads
        /// the pair back only when r and s have equal length.
        /// </summary>
        public byte[] CalculateDSASignature(byte[] m)
        {
            byte[] r, s;

            _store.GetService<IDSASigner>().DSASign(m, this._certificate.GetPublicKey(), out r, out s);
			return r.Concat(s);
        }
		
		public byte[] CalculateDSASignature(byte[] m, Key signer)
		{
			byte[] r, s;

			_store.GetService<IDSASigner>().DSASign(m, signer, out r, out s);
			return r.Concat(s);
		}

		public bool VerifyDSASignature(byte[] m, byte[] verifydata)
		{
			return this.VerifyDSASignature(m, this._certificate.GetPublicKey(), verifydata);
		}

		public bool VerifyDSASignature(byte[] m, Key signer, byte[] verifydata)
		{
			// Integer halving: 64 bytes give r from bytes 0 to 31 and s from 32 to 63; with 65
			// bytes the last byte is left out.
			var l = verifydata.Length / 2;

			var r = new byte[l];
			var s = new byte[l];

			Array.Copy(verifydata, 0, r, 0, l);
			Array.Copy(verifydata, l, s, 0, l);

			bool stat;
			stat = _store.GetService<IDSASigner>().DSAVerify(m, signer, r, s);
			// A failed check is logged as a warning and returned as false, not thrown.
			if (!stat)
			{
				Log.CreateWarning().WithEventCode(this, "VerifyDSASignature").
					WithHeader("signature validation error.").Submit();
			}
			return stat;
		}
		#endregion

		public ISecurityProtocolTerminal CreateClient()
		{
			return ProtocolFactory.CreateClient(this, 0L);
		}

		public ISecurityProtocolTerminal CreateServer()
		{
			return ProtocolFactory.CreateServer(this);
		}

		/// <summary>
		/// Only the key ID is stored, so later trust checks match on the ID alone.
		/// </summary>
		public void GrantNameTrust(Key rootkey)
		{
			_nameroots.Add(rootkey.ID);
		}

		public void RevokeNameTrust(Key rootkey)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Only the first key in the chain is checked against the granted roots; a null or empty
		/// chain throws.
		/// </summary>
		bool ICertificateNameTrustProvider.IsTrustedName(ICertificate certificate, Key[] keychain)
		{
			if (certificate == null) throw new ArgumentNullException("certificate");
			if ((keychain == null) || (keychain.Length == 0)) throw new ArgumentNullException("keychain");

			// helper method for certificates to be issued.
			return _nameroots.Contains(keychain[0].ID);
		}
	}
}
