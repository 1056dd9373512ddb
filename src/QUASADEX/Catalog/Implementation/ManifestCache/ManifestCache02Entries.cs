/*
 * Keeps the in-memory map of cache entries keyed by digest bytes and answers status requests on
 * the state machine. An entry is created on its first request and returned to later ones; a reset
 * clears the map. A status event handles its arguments in order and always receives the results
 * gathered so far before it completes, with the error that stopped it, if any.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using QUASADEX.Catalog.Abstract;
using QUASADEX.Catalog.Cache;
using QUASADEX.Commands.Catalog.Cache;


namespace QUASADEX.Catalog.Implementation.ManifestCache
{
	internal abstract class ManifestCache02Entries: ManifestCache01State
	{
		private readonly Dictionary<byte[], IManifestCacheEntry> _entries;

		public ManifestCache02Entries(IExecutionTarget et): base(et)
		{
			_entries = new Dictionary<byte[], IManifestCacheEntry>(new ByteArrayComparer());
			AddHandler<GetStatusEvent>(ProcessGetStatus);
		}
		private void ProcessGetStatus(GetStatusEvent e)
		{
			Exception       error      = null;
			IEnumerable<string> arguments  = e.Arguments;
			List<object>        results    = new List<object>();

			try
				{
					// No arguments means the summary status alone.
					if (!arguments.Any()) arguments = new[]{ "status" };
					// Processing stops at the first unknown argument; for example list, bogus,
					// status yields only the listing plus an ArgumentException.
					foreach (var argument in arguments)
						switch (argument)
						{
							case "status":
								results.AddRange(GetSummaryStatus());
							break;
							case "list":
								results.Add(GetListing());
							break;
							case "reset":
								OnResetManifestCache();
							break;
							default:
								throw new ArgumentException("E2491-13: manifest cache status argument " + argument.Quote() + " was not accepted.");
						}
				}
			catch (Exception ex)
				{
					error = ex;
				}
			finally
				{
					// Set in finally so the caller sees results gathered before a failure.
					e.Result = results;
				}

			e.Complete(error);
		}
		protected override void OnResetManifestCache()
		{
			base.OnResetManifestCache();
			lock (_entries) _entries.Clear();
		}

		/// <summary>
		/// Get-or-create under the lock: a missing key gets a new entry that stays in the map, so
		/// even lookups of unknown keys add entries.
		/// </summary>
		protected override IManifestCacheEntry GetEntry(byte[] key)
		{
			IManifestCacheEntry entry;

			lock (_entries)
				if (!_entries.TryGetValue(key, out entry))
					{ entry = new ManifestCacheEntry(key); _entries.Add(key, entry); }

			return entry;
		}

		private IEnumerable<object> GetSummaryStatus()
		{
			yield return new ManifestSummaryStatus { State = GetObjectState(), CacheLocation = StoreURI, NumberOfEntries = _entries.Count };
		}
		private ManifestCacheCollectionResult GetListing()
		{
			lock (_entries)
				return new ManifestCacheCollectionResult { Items = (from e in _entries.Values where e.Binding != null select ConvertCacheItem(e)).ToArray() };
		}
		private ManifestCacheItemResult ConvertCacheItem(IManifestCacheEntry argument)
		{
			return new ManifestCacheItemResult
				{
					Anchor         = new SessionIdentifier(argument.Key, false),
					ContentKey     = new SessionIdentifier(argument.Binding.ContentKey, false),
					CaptureTime    = argument.Binding.CaptureTime, 
					ExpirationTime = argument.Binding.ExpirationTime,
					FailoverTime   = argument.Binding.FailoverTime,
				};
		}
	}
}
