/*
 * Keeps one process-wide registry of contingent entries, keyed by lower-cased host name, and hands
 * out clients, viewers and network bindings from it. Every public lookup first normalizes the
 * name; GetEntry then finds or creates the entry under a lock on the dictionary, so repeated names
 * share one entry. The first await of WasCacheLoaded scans the default manifest directory once,
 * registers an entry for each valid *.xml file name and waits for all of their manifests.
 * GetClient and GetContingents wait on that load; OpenContingent, JoinNetwork and GetViewer do
 * not. RegisterDriver exposes GetClient to DRATAVELFactory under the "cuty" scheme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BRIVOTEC.Contingent;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using CUBE4744;
using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Network;
using Common;

namespace BRIVOTEC.Consensus.Client
{
	public class CubeContingentManager
	{
		static readonly Lazy<CubeContingentManager> _instance = new Lazy<CubeContingentManager>(ValidateInstance);

		readonly Dictionary<string, CubeContingentEntry> _contingents;

		/// <summary>
		/// Created on first access, so the cache scan runs once; every later await shares the same
		/// task, including its fault if the scan failed.
		/// </summary>
		readonly Lazy<Task<bool>> _wascacheloaded;

		public static CubeContingentManager Instance
		{
			get { return _instance.Value; }
		}

		public string ClientNetworkName { get; set; }

		static ContingentManifestCache CMC
		{
			get { return ContingentManifestCache.Instance; }
		}

		public X509Certificate2 DefaultCredential { get; set; }

		public Task<bool> WasCacheLoaded
		{
			get { return _wascacheloaded.Value; }
		}

		public bool EnableSimulator { get; set; }

		CubeContingentManager()
		{
			_contingents   = new Dictionary<string, CubeContingentEntry>();
			_wascacheloaded = new Lazy<Task<bool>>(ValidateWasCacheLoaded);
		}

		public override string ToString()
		{
			return GetType().Name;
		}

		void Trace( bool condition, string message )
		{
			if (condition)
				Common.Log.CreateDebug()
				       .WithHeader("[{0,-30}] {1}", this, message)
				       .Submit();
		}

		void Warning( bool condition, string message )
		{
			if (condition)
				Common.Log.Create(LogSeverity.Warning)
				       .WithHeader("[{0,-30}] {1}", this, message)
				       .Submit();
		}

		static CubeContingentManager ValidateInstance()
		{
			return new CubeContingentManager();
		}

		async Task<bool> ValidateWasCacheLoaded()
		{
			await LoadContingentCache();
			return true;
		}

		public IContingentEntry OpenContingent( string contingent )
		{
			contingent = NormalizeContingentName(contingent);
			return GetEntry(contingent);
		}

		public void JoinNetwork( string contingent, INetworkAdapter adapter, params string[] endpoints )
		{
			contingent = NormalizeContingentName(contingent);
			var entry = GetEntry(contingent);
			foreach (var s in endpoints)
				entry.Bind(adapter, s);
		}

		public async Task<ICUBE4365Client> GetClient( string contingent, X509Certificate2 credential )
		{
			contingent = NormalizeContingentName(contingent);
			if (!ContingentManifestCache.IsValidContingentName(contingent))
				throw new ArgumentException("E5240-02: contingent name invalid.");

			// Waits for the one-time cache scan, so entries named in the cache directory have had
			// their manifests loaded before a client is built from them.
			await WasCacheLoaded;

			var entry = GetEntry(contingent);
			if (entry != null)
				return await entry.GetClient(credential);

			throw new ApplicationException("E4762-27: CUBE contingent " + contingent.Quote() + " was not found.");
		}

		public IContingentViewer GetViewer( string contingent )
		{
			contingent = NormalizeContingentName(contingent);
			return GetEntry(contingent)
						.Viewer;
		}

		public async Task<IContingentEntry[]> GetContingents()
		{
			await WasCacheLoaded;

			lock (_contingents)
				return _contingents.Values.ToArray();
		}

		public void Cleanup()
		{
			// Entries are handed to the DisposalContext and removed while the lock is held; the
			// context's own disposal at the end of the using block happens after the lock is
			// released.
			using (var dc = new DisposalContext(true))
				lock (_contingents)
				{
					dc.AddDisposal(_contingents.Values);
					_contingents.Clear();
				}
		}

		public static void RegisterDriver()
		{
			DRATAVELFactory.RegisterFactory("cuty", CreateDriver);
		}

		static ICUBE4365Client CreateDriver( Uri uri, object credential )
		{
			// Takes the text between the first ':' and the next ':' or '?', so "cuty:alpha?x=1"
			// gives "alpha"; with no separator, part is null and NormalizeContingentName throws.
			var part = uri.ToString()
						.Split(':', '?')
						.Skip(1)
						.FirstOrDefault();

			// Result blocks the factory caller until the asynchronous GetClient finishes, because
			// the factory callback is synchronous.
			return Instance.GetClient(part, (X509Certificate2)credential).Result;
		}

		string NormalizeContingentName( string argument )
		{
			if (string.IsNullOrWhiteSpace(argument))
				throw new ArgumentException("E4784-22: contingent argument malformed.");

			// A name that already passes host-name validation is kept as given; any other name is
			// resolved through CubeRepositoryFinder. Lower-casing lets "Alpha" and "alpha" map to
			// one entry.
			var host = NameValidation.ValidateHostName(argument)
							? argument
							: CubeRepositoryFinder.GetHostName(argument);

			host = host.ToLower();
			return host;
		}

		CubeContingentEntry GetEntry( string contingent, bool createif = true )
		{
			CubeContingentEntry entry;

			lock (_contingents)
			{
				// Adds an entry only when the name is missing and createif is true; with createif
				// false, an unknown name yields null.
				if (!_contingents.TryGetValue(contingent, out entry) && createif)
				{
					entry = new CubeContingentEntry(this, contingent);
					_contingents.Add(contingent, entry);
				}
			}

			return entry;
		}

		async Task LoadContingentCache( string searchpath = null )
		{
			searchpath = searchpath ?? ContingentManifestCache.DefaultSearchPath;

			var entries = new List<CubeContingentEntry>();
			// When the directory is missing, the load still completes with no entries and only
			// logs a warning.
			if (Directory.Exists(searchpath))
			{
				Trace(true, "M4778-02: loading cache " + searchpath.Quote() + " ...");

				// Only the top directory is searched; names failing IsValidContingentName are
				// skipped, and a repeated name folds into the same entry through GetEntry.
				foreach (var file in Directory.GetFiles(searchpath, "*.xml"))
				{
					var name = Path.GetFileNameWithoutExtension(file);
					name = name.ToLower();
					if (ContingentManifestCache.IsValidContingentName(name))
						entries.Add(GetEntry(name));
				}

				Trace(true, "M4778-02: loading manifests ...");

				// Waits for every entry's Manifest task; a fault in any of them faults this load,
				// and with it every await of WasCacheLoaded.
				await Task.WhenAll(entries.Select(e => e.Manifest));
			}
			else
				Warning(true, "W4778-03: CUBE contingent cache directory not available.");
		}
	}
}
