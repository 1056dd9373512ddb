/*
 * Process-wide cache of contingent manifests keyed by normalized name, reached through the
 * Instance singleton. LookupContingent normalizes and validates a name, then gets or creates one
 * entry per name under a lock. Every caller asking for the same name therefore shares that entry
 * and awaits its Manifest task. SearchPath starts with one default folder under the user's local
 * application data.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Threading.Tasks;
using System.Collections.Generic;

using Common;
using Common.Stateful;

using BRIVOTEC.Network;
using BRIVOTEC.Security;

namespace BRIVOTEC.Contingent
{
	public class ContingentManifestCache : StatefulObject
	{
		public List<string> SearchPath { get; }

		private readonly Dictionary<string, ContingentManifestEntry> _entries;

		private static readonly Lazy<ContingentManifestCache> _instance = new Lazy<ContingentManifestCache>(() => new ContingentManifestCache());

		private static readonly Lazy<string> _defaultsearchpath = new Lazy<string>(GetDefaultSearchPath);

		public static string DefaultSearchPath
		{
			get { return _defaultsearchpath.Value; }
		}

		private static string GetDefaultSearchPath()
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QUASADEX", "ContingentCache");

			Log.Debug("M4777-17: CUBE contingent cache default search path " + path.Quote() + ".");

			return path;
		}

		public static ContingentManifestCache Instance { get => _instance.Value; }

		private ContingentManifestCache()
		{
			this.SearchPath = new List<string>();

			this.SearchPath.Add(DefaultSearchPath);

			this._entries = new Dictionary<string, ContingentManifestEntry>();
		}

		public async Task<IContingentManifest> LookupContingent(string argument)
		{
			// Normalizing first means " Alpha " and "alpha" share one entry.
			argument = argument.ToLower().Trim();

			if (IsValidContingentName(argument) == false)
			{
				throw new ArgumentException("E4776-07: invalid contingent name.");
			}

			ContingentManifestEntry entry = this.GetEntry(argument, createif: true);

			IContingentManifest result = await entry.Manifest;

			return result;
		}

		private ContingentManifestEntry GetEntry(string contingentname, bool createif)
		{
			ContingentManifestEntry rslt;

			lock (this._entries)
			{
				// With createif false, a missing name returns null. With createif true, the entry
				// is created and stored while the lock is held, so two concurrent lookups cannot
				// add duplicates.
				if (this._entries.TryGetValue(contingentname, out rslt) == false && createif == true)
				{
					rslt = new ContingentManifestEntry(this, contingentname);

					this._entries.Add(contingentname, rslt);
				}
			}

			return rslt;
		}

		public static bool IsValidContingentName(string argument)
		{
			return NameValidation.ValidateHostName(argument);
		}
	}
}
