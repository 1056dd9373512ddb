using QUASADEX.Commands.Catalog.Cache;
using QUASADEX.Catalog.Abstract;
using Common;

using System;
using System.Linq;
using System.IO;

namespace QUASADEX.Catalog.Cache
{
	internal class ManifestCacheEntry
		: IManifestCacheEntry
	{
		/**
		 * The read only, thread-safe key used for the fid cache tree.
		 */
		public byte[] Key { get; private set; }

		/**
		 * The thread-global safe binding set for the manifest.
		 */
		public ManifestCacheBinding Binding { get; private set; }

		/**
		 * A wrapper function that will supply a stream from the
		 * supported manifest store. Normally a file store but could be any valid
		 * local store (relative to the cache mechanism).
		 */
		public Func<Stream> Content { get; set; }

		//

		public ManifestCacheEntry(byte[] key)
		{
			Key = key;
		}

		//

		public void AddBinding(ManifestCacheBinding binding)
		{
			Binding = binding;
		}

		/// <summary>
		/// With failover, the later failover time can keep a binding alive after it expires; an
		/// entry without a binding is always expired.
		/// </summary>
		public bool IsExpired(bool failover)
		{
			if (Binding != null)
			{
				var now = DateTime.UtcNow;

				// Expiry is compared against UTC now, so binding times must be UTC.
				if (failover == true && now < Binding.FailoverTime)
					return false;

				if (now < Binding.ExpirationTime)
					return false;

				return true;
			}

			return true;
		}
	}
}
