/*
 * Gives the domain its own trust collection, created lazily with the identity manager's trust
 * collection as its parent. It adds the trust statements from each accepted manifest to that
 * collection.
 */
using System;
using Common;
using QUASADEX.Commands.Trust;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using System.Linq;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
	internal abstract class DomainHandle070Trust : DomainHandle060Manifest
	{
		private readonly Lazy<ITrustCollection> _trust;
		/// <summary>
		/// Each access asks the factory for a converter instance.
		/// </summary>
		protected ITrustStatementConverter TrustStatementConverter => ObjectFactory.CreateInstance<ITrustStatementConverter>();
		public override ITrustCollection Trust => _trust.Value;
		protected DomainHandle070Trust(IExecutionTarget et) : base(et)
		{
			_trust = new Lazy<ITrustCollection>(this.CreateTrustCollection);
		}
		private ITrustCollection CreateTrustCollection()
		{
			ITrustCollection tc;
			// The name is the domain name with a "tc:domain:" prefix, e.g. domain "a" gives
			// "tc:domain:a".
			string tn = "tc:domain:" + Name!;
			ITrustCollection? parent; this.Target.GetIdentityManager().GetService(out parent);
			tc = new TrustCollection(this, tn, new ITrustCollection[] { parent }).WithGroup(TrustCollectionGroup.client);
			return tc;
		}
		protected override void OnManifestAccepted(ManifestAcceptEvent e)
		{
			// After base handling, the manifest's TrustElement items are converted into one
			// statement, with evidence scoped to this domain, and added to Trust; the context is
			// disposed afterwards.
			base.OnManifestAccepted(e);
			using (var ctx = Target!.CreateContext())
			{
				IEvidenceReferrer ev = EvidenceFactory.Create(e.Manifest, new DomainTrustScope(Name!));
				var statement = TrustStatementConverter.ConvertTrustElementsToStatement(ctx, e.Manifest.Items.OfType<TrustElement>(), null, ev);
				Trust.Add(statement);
			}
		}
	}
}
