/*
 * Exposes certificates stored as the Certificate attribute on keys in a key store. The list is
 * built lazily into _certificates by Populate. RegisterCertificate and DeleteCertificate clear it
 * when they change an attribute, so the next read rebuilds it. GetService answers for this
 * collection and otherwise delegates to the store, so certificates validated against this object
 * can reach both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Security.ECIC;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;

namespace Security.Certificates
{
	public partial class KeyStoreCertificateCollection : IServiceProvider, ICertificateCollection, ICertificateCatalog
	{
		private readonly IKeyStore _store;

		private ICertificate[] _certificates;

		public KeyStoreCertificateCollection(IKeyStore store)
		{
			if (store == null)
			{
				throw new ArgumentNullException("store");
			}
			this._store = store;
		}

		public object GetService(Type stype)
		{
			// Any requested type that the runtime type of this object can be assigned to returns
			// this object itself.
			if (stype.IsAssignableFrom(base.GetType()))
			{
				return this;
			}
			return this._store.GetService(stype);
		}

		public ICertificate[] LookupByCA(byte[][] ids)
		{
			Validate();
			HashSet<byte[]> hashNames = new HashSet<byte[]>(ids, new ByteArrayComparer());
			// A certificate matches when it has at least one chain key and the ID of its first
			// chain key is among ids. For example, with ids containing A, a certificate whose
			// chain starts with key A is returned and one with an empty chain is not.
			return _certificates.OfType<IECICertificate>().Where((IECICertificate c) => c.ChainLength > 0).Where((IECICertificate c) => hashNames.Contains(c.GetChainKeys()[0].ID)).ToArray();
		}

		public ICertificate[] GetCertificates()
		{
			Validate();
			// Returns a copy, so callers cannot change the cached array.
			return _certificates.ToArray();
		}

		public void RegisterCertificate(ICertificate certificate, object source)
		{
			if (source == null)
			{
				byte[] bytes = certificate.GetBytes();
				Key publicKey = certificate.GetPublicKey();
				byte[] keyAttribute = _store.GetKeyAttribute(publicKey, KeyAttribute.Certificate);
				// The attribute is written, and the cache cleared, only when the stored bytes
				// differ from the certificate's bytes.
				if (!new ByteArrayComparer().Equals(keyAttribute, bytes))
				{
					_store.SetKeyAttribute(publicKey, KeyAttribute.Certificate, bytes);
					InvalidateCertificates();
				}
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void InvalidateCertificates()
		{
			_certificates = null;
		}

		/// <summary>
		/// Removes the certificate attribute from the certificate's key.
		/// </summary>
		public void DeleteCertificate(ICertificate certificate)
		{
			// Writing null for the attribute and clearing the cache means the next read rebuilds
			// the list without this certificate.
			_store.SetKeyAttribute(certificate.GetPublicKey(), KeyAttribute.Certificate, null);
			InvalidateCertificates();
		}

		private void Validate()
		{
			if (_certificates == null)
			{
				Populate();
			}
		}

		private void Populate()
		{
			List<ICertificate> list = new List<ICertificate>();
			IEnumerable<Key> keysWithAttribute = _store.GetKeysWithAttribute(KeyAttribute.Certificate);
			foreach (Key item in keysWithAttribute)
			{
				try
				{
					byte[] keyAttribute = _store.GetKeyAttribute(item, KeyAttribute.Certificate);
					IECICertificateTemplate iECICertificateTemplate = new ECICertificateFactory().Load(keyAttribute);
					iECICertificateTemplate.Validate(this);
					list.Add(iECICertificateTemplate);
				}
				catch (Exception ex)
				{
					// A certificate that fails to load or validate is logged and skipped, so the
					// others are still listed.
					Log.Warning("key {0} certificate load error:\n{1}", item.ID.ToBase32(), ex.ToSummaryString());
				}
			}
			// The result is cached even when it is empty, and it is rebuilt only after
			// InvalidateCertificates.
			_certificates = list.ToArray();
		}
	}
}
