/*
 * Builds per-user collection security, fills its participant list from sharing groups, and creates
 * publication protection objects. The extension overload packs its arguments into
 * CollectionSecurityParameters and defers to the parameter overload. That overload validates the
 * actor, normalizes the URI, attaches a CollectionSecurity under a hashed key, applies any sharing
 * group and then acquires the protection key.
 */
using System;
using System.Threading.Tasks;
using global::Security.Context;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Security;
using Common;
using DORLERIA.Changes;
using DORLERIA.Security.Collections;
using DORLERIA.Security.Data;
using DORLERIA.Security.Publications;
using DORLERIA.Streams;
using DORLERIA.Streams.Caching;
using DORLERIA.Validation;

namespace DORLERIA.Security
{
	public static class DORLERIASecurityOperations
	{
		#region Collection Security

		public static async Task<ICollectionSecurity> AcquireCollectionSecurity(
			this ISecurityContext security, string collectionuri,
			IRepositoryLocator repository = null, bool allowcreate = false,
			ICertificateResolver resolver = null, SharingGroup sgroup = null)
		{
			var csp = new CollectionSecurityParameters();
			csp.Actor = security;
			csp.CollectionURI = collectionuri;
			csp.Repository = repository;
			csp.AllowCreate = allowcreate;
			csp.Resolver = resolver;
			csp.SG = sgroup;
			return await AcquireCollectionSecurity(csp);
		}

		public static async Task<ICollectionSecurity> AcquireCollectionSecurity(
			CollectionSecurityParameters p)
		{
			// Must come before the cache key is built, because that key reads p.Actor.UserName.
			var actor = ValidateSecurityContext(p.Actor);
			// With optional left false, a blank or non-absolute URI throws ArgumentException here.
			var colluri = CollectionUriValidator.NormalizeCollectionURI(
				p.CollectionURI);
			var cachekey = (colluri?.ToString() + ":" + p.Actor.UserName).ToSHA256();
			var result = StreamKeyManager.Attach(cachekey, k => 
				new CollectionSecurity(p), true);
			var sg = p.SG;

			if (sg != null)
			{
				result.Participants.Apply(sg, true);
			}

			// AllowCreate is passed on to decide whether a missing protection key may be created.
			await result.AcquireProtectionKey(p.AllowCreate);

			return result;
		}

		public static async Task ApplySharingGroup(
			this ICollectionSecurity colsec, SharingGroup sgroup,
			ICertificateResolver resolver)
		{
			await colsec.Participants.ApplySharingGroup(sgroup, resolver);
		}

		public static async Task ApplySharingGroup(
			this ParticipantCollection pcol, SharingGroup sgroup,
			ICertificateResolver resolver = null)
		{
			// Falls back to the collection's own Resolver; if both are null it throws before any
			// lookup is made.
			resolver = resolver ?? pcol.Resolver ?? throw new ArgumentNullException(
				nameof(resolver));

			// Participants are added one at a time, so an unresolved user throws after earlier
			// users have already been added.
			foreach (var p in sgroup.Participants)
			{
				var lresult = await resolver.Lookup(p.UserName);
				var error = lresult.Error;
				
				if (error != null)
					throw new ApplicationException(
						"E4526-01: user " +
						p.UserName.Quote() +
						" was not resolved.", error);

				pcol.Add(lresult.Security);
			}
		}

		#endregion

		#region Publication Protection

		public static IPublicationProtection CreatePublicationProtection(
			ISecurityContext actor)
		{
			// Each call returns a new object bound to the given actor.
			return new PublicationProtection4999(actor);
		}

		#endregion
		#region Helpers

		private static ISecurityContext ValidateSecurityContext(
			ISecurityContext security)
		{
			if (security == null)
				throw new ArgumentException("E4942-06: " +
					"security context required.");

			return security;
		}

		#endregion
	}
}
