/*
 * Implements the public cache operations on top of the state machine. Lookup and Inject both turn
 * the anchor into one digest, wait until the cache is Ready, and get or create that entry. With
 * write parameters they queue a WriteCacheEvent and wait for it; without, they read the entry's
 * content. Either way the result carries expiry flags from the entry. Status requests also travel
 * through the machine as an event and block until handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using QUASADEX.Catalog.Abstract;
using QUASADEX.Catalog.Cache;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Cache;


namespace QUASADEX.Catalog.Implementation.ManifestCache
{
/*
	Here we present real behavior for manifest-cache objects.

	@Requirement
		- Map targeting to read and write content
*/
	internal abstract class ManifestCache0Z: ManifestCache03FileStore
	{
		public ManifestCache0Z(IExecutionTarget et): base(et) { }

		public sealed override ManifestCacheResult Inject(IExecutionContext ec, ManifestCacheInjectCommand node)
		{
			ManifestCacheResult result;

			try
				{
					result = Accept(ec, node.Anchor, node.Write);
					if (result.Updated) Status("M2493-19: manifest cache " + DigestFormatter.To20String(result.Key.Data) + " injected.");
				}
			catch (Exception ex)
				{
					// Any failure is rethrown wrapped, keeping the original as the inner
					// exception.
					throw new ApplicationException("E2494-01: manifest cache inject failed.", ex);
				}

			return result;
		}
		public sealed override ManifestCacheResult Lookup(IExecutionContext ec, ManifestCacheLookupCommand node)
		{
			// Lookup passes the node's write parameters too, so a lookup that carries them writes
			// just like Inject.
			return Accept(ec, node.Anchor, node.Write);
		}
		public sealed override IEnumerable<object> GetStatus(IEnumerable<string> arguments)
		{
			// The arguments are copied to an array, then the caller blocks until ProcessGetStatus
			// completes the event.
			return QueueEvent(new GetStatusEvent(arguments.ToArray())).WaitAndValidate().Result;
		}
		protected override void OnResetManifestCache()
		{
			base.OnResetManifestCache();
			if (StoreURI != null) Information("M2493-20: QUASADEX manifest cache " + StoreURI.Quote() + " was cleared.");
		}

		private void WriteContent(IExecutionContext ec, IManifestCacheEntry entry, ManifestCacheWriteParameters p)
		{
			var                 content   = ContentConverter.ConvertToStream(ec, p.Content);
			DateTime?           expiry    = p.ExpirationTime, failover = p.FailoverTime;

			// An unset time (default DateTime) falls back to now plus the default; for example a
			// write at 12:00 UTC with no times set expires at 13:00 and fails over at 12:00 the
			// next day.
			expiry   = expiry   != default(DateTime)?   expiry :   DateTime.UtcNow.AddSeconds(DefaultExpirationInterval);
			failover = failover != default(DateTime)? failover :   DateTime.UtcNow.AddSeconds(DefaultFailoverInterval);
			QueueEvent(new WriteCacheEvent(entry, content) { ExpirationTime = expiry.Value, FailoverTime = failover.Value }).WaitAndValidate();
		}
		private void EnsureReady()
		{
			// Skips the wait once Ready; otherwise blocks until the machine completes the wait
			// event.
			if (!(State is Ready)) QueueEvent(new WaitReadyEvent()).WaitAndValidate();
		}
		private ManifestCacheResult Accept(IExecutionContext ec, object anchor, ManifestCacheWriteParameters write)
		{
			var result = new ManifestCacheResult();

			EnsureReady();

			IManifestCacheEntry entry;
			var                          anchors  = QualifierConverter.ConvertToDigestCollection(ec, anchor);
			var                          codigest = anchors.Digests.TheOneAndOnly();

			result.Key  = new SessionIdentifier(codigest, false);
			// The entry is created if absent, so a miss still leaves an entry in the map.
			entry       = GetEntry(codigest);

			if (write != null)
				{
					WriteContent(ec, entry, write);
					result.Updated = true;
					result.Found   = true;
				}
			else
				{
					// Found stays false when the entry has no content reader or the reader returns
					// null.
					if (entry.Content != null)
						{
							result.Content = entry.Content();
							result.Found   = result.Content != null;
						}

					if (Verbose)
						if (result.Content != null) Log.Debug("M2490-21: manifest cache {0} read {1} bytes ...", DigestFormatter.To20String(codigest), result.Content.Length);
						else                        Log.Debug("M2490-21: manifest cache {0} not found.", DigestFormatter.To20String(codigest));

				}

			// The flags are computed for reads and writes alike, from the entry after any write
			// has been applied.
			result.NotExpired  = !entry.IsExpired(false);
			result.NotForFailover = entry.IsExpired(true);
			if (entry.Binding != null) result.ExpirationTime = entry.Binding.ExpirationTime;

			return result;
		}
	}
}
