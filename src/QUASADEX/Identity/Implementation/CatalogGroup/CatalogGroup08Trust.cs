/*
 * Keeps the set of principals accepted as manifest signers for a catalog group. The set is seeded
 * from the owner entries of the initial access control when the group moves from Initial to
 * Loading. It grows with every publisher found in a registered publication record. Acceptance
 * checks membership in this set, except that any signer passes while there is neither an initial
 * manifest nor a recorded signer. Every read and write of the set locks on the set itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Publication.Roles;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;

using static QUASADEX.Converter.CommonConverters;

using QUASADEX.Trust;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
	/// <summary>
	/// State 08 - Trust (un)qualified
	/// </summary>
	internal abstract class CatalogGroup08Trust : CatalogGroup05Table
	{
		#region Properties
		public override IEnumerable<IIdentityReference> ManifestSigners { get => GetSigners(); }
		#endregion

		#region Fields
		private readonly HashSet<IPrincipalHandle> _signers;
		#endregion

		#region Constructors
		protected CatalogGroup08Trust(IExecutionTarget et) : base(et)
		{
			_signers = new HashSet<IPrincipalHandle>();
		}
		#endregion

		#region Methods
		private IEnumerable<IIdentityReference> GetSigners()
		{
			lock (_signers)
			{
				// The list is built inside the lock, so callers get a snapshot that later
				// additions do not change.
				return _signers.Select(p => p.GetIdentityReference()).ToList();
			}
		}

		protected override void OnStateChanged(CatalogGroupState sold, CatalogGroupState snew)
		{
			if (sold is Initial && snew is Loading)
			{
				// Signers are seeded before the base handling of the transition runs.
				InitializeManifestSigners();
			}

			base.OnStateChanged(sold, snew);
		}

		protected override void RegisterSecurity(IPublicationRecord pr, RegisterSecurityDisposition disposition)
		{
			int count = 0;

			// Only elements that carry a publisher role count. Identities that fail to resolve add
			// nothing and are not counted.
			foreach (var id in pr
				.Items
				.OfType<PublicationIdentityElement>()
				.Where(e => e.Roles.Any(r => r is PublisherRole)) // filter out non-publishers
				.SelectMany(e => ResolveIdentity(e.Identity)))
			{
				Trace(@"M3189-01: register manifest signer " + id.Name + " ...");
				AddManifestSigner(id);
				count++;
			}

			// The warning also appears when publishers were listed but none of them resolved.
			if (0 == count)
			{
				Warning(@"W3189-02: group manifest [" + pr +  @"] contained no publishers.");
			}
		}

		protected override void AddManifestSigner(IPrincipalHandle signer)
		{
			bool added;

			lock (_signers)
			{
				added = _signers.Add(signer);
			}

			// A signer that was already present is added silently. Tracing happens outside the
			// lock.
			if (added)
				Trace(@"manifest signer " + signer.QualifiedName.Quote() + @" was added.");
		}

		protected sealed override bool QualifyManifestSigners(TrustStatement signers)
		{
			// Signers in the statement that are not principal handles are dropped. One acceptable
			// signer is enough to qualify the statement.
			return QUASADEX.Converter.CommonConverters.TrustStatementConverter.GetSigners(signers).OfType<IPrincipalHandle>().Any(IsAcceptableManifestSigner);
		}

		private void InitializeManifestSigners()
		{
			// all [owner:] entries in access control are considered as manifest signers
			foreach (var signer in InitialAccessControl.Entries
				.Where(e => e.Method is OwnerAccess)
				.SelectMany(e => ResolveIdentity(e.Identity)))
			{
				AddManifestSigner(signer);
			}
		}

		/// <summary>
		/// Yields zero or one principal. A conversion error is logged as a warning instead of being
		/// thrown, so one bad entry does not stop the others.
		/// </summary>
		private IEnumerable<IPrincipalHandle> ResolveIdentity(Object argument)
		{
			IPrincipalHandle result = null;

			try
			{
				using (IExecutionContext ec = Target.CreateContext())
				{
					result = SecurityConverter.ConvertToPrincipalHandle(ec, argument, false);
				}
			}
			catch (Exception e)
			{
				Warning(@"W3185-14: catalog group identity [" + argument?.ToString() + @"] resolution failed [" + e.GetType().Name + @"]:", e);
			}

			if (result != null)
				yield return result;
		}

		protected override Boolean IsAcceptableManifestSigner(IPrincipalHandle principal)
		{
			bool result;

			lock (_signers)
			{
				//	when the table is empty, anything is acceptable
				if ((InitialManifest == null) && !_signers.Any())
				{
					result = true;
				}
				else
				{
					// Once any signer is recorded, or an initial manifest exists, only principals
					// in the set are accepted.
					result = _signers.Contains(principal);
				}

				// Acceptance and rejection are logged only in verbose mode. The result is the same
				// either way.
				if (Verbose)
				{
					if (result)
						Trace(@"M3185-16: catalog group [" + this + @"] signer " + principal.Name.Quote() + @" accepted.");
					else
						Warning(@"R3185-13: catalog group [" + this + @"] signer " + principal.Name.Quote() + @" was not accepted in state [" + State + @"].");
				}
			}

			return result;
		}
		#endregion
	}
}
