using System;
using System.Threading.Tasks;
using Common;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Security;
using QUASADEX.Converter;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Trust;
using Security;

namespace QUASADEX.Security.Implementation.KeyStoreCollection
{
	/// <summary>
	/// Closing layer of the key-store collection: the public requests queue their events and wait,
	/// and identities are acquired from the collection's stores.
	/// </summary>
	public abstract class KeyStoreCollection0Z : KeyStoreCollection02Manager, ICollectionPrincipalFactory, ISupportAssetQuery
	{
		/// <summary>
		/// Domains whose key-store managers may host identities in this collection.
		/// </summary>
		private readonly DomainTrustMap _domaintrust;

		protected override DomainTrustMap DomainTrust => _domaintrust;

		protected KeyStoreCollection0Z(IExecutionTarget et)
			: base(et)
		{
			_domaintrust = new DomainTrustMap(new KeyStoreManagerIntent(), this);
		}

		public override object GetService(Type stype)
		{
			if (stype.IsAssignableFrom(GetType()))
				return this;
			if (stype.IsAssignableFrom(typeof(IObjectWithDomainPermissions)))
				return DomainTrust;
			return null;
		}

		public override IKeyStoreHandle OpenStore(string namerequested)
		{
			return QueueEvent(new OpenEvent(namerequested)).WaitAndValidate().Result;
		}

		public override ISecurityPrincipal AcquireIdentity(IExecutionContext ec, string namerequested, ISecurityPrincipal host, object caller)
		{
			return QueueEvent(new AcquireIdentityEvent(ec, namerequested, host, caller)).WaitAndValidate().Result;
		}

		/// <summary>
		/// Answers a collection query for this container's URI from its own target.
		/// </summary>
		public override bool Match(object argument, object requestor)
		{
			return argument is KeyStoreCollectionSpecifier s
				&& Equals(s.Argument, URI)
				&& Target.MatchTarget(requestor, allowdirect: true);
		}

		/// <summary>
		/// The host must be trusted as key-store manager for the domain of the requested name.
		/// </summary>
		protected override void ValidateHostIdentityTrusted(string domain, ISecurityPrincipal host, string namerequested)
		{
			if (domain == null || !DomainTrust.Qualify(domain, new KeyStoreManagerIntent(), host))
				throw new ArgumentException("host " + host.Name.Quote() + " is not trusted to acquire " + namerequested.Quote() + ".");
		}

		/// <summary>
		/// Acquisition opens a store and loads a certificate, so it runs on a task, not on the
		/// event loop.
		/// </summary>
		protected override void ProcessAcquireIdentity(AcquireIdentityEvent e)
		{
			new Task(() => AcquireIdentityWork(e)).Start();
		}

		private void AcquireIdentityWork(AcquireIdentityEvent e)
		{
			Exception error = null;

			try
			{
				if (e.Host != null)
				{
					CommonConverters.DomainConverter.TryGetDomainName(e.NameRequested, out string domain);
					ValidateHostIdentityTrusted(domain, e.Host, e.NameRequested);
				}
				else if (IsHostIdentityRequired)
					throw new ArgumentException("key-store container [" + this + "] requires a host identity.");

				var store = OpenStore(e.NameRequested);
				var locator = new CollectionIdentityLocator { Name = e.NameRequested, Collection = this };
				var cert = store.GetService<IKeyStoreCertificateLookup>().GetCertificateForName(e.EC, locator)
					?? throw new CertificateUnavailableException("certificate " + e.NameRequested.Quote() + " not found in [" + this + "].");

				e.Result = new IdentityFactory(e.EC).CreatePrincipalHandle(store, cert);
			}
			catch (Exception x)
			{
				error = x;
			}

			e.Complete(error);
		}
	}
}
