/*
 * Manages the process-wide table of contingent entries, keyed by normalized lower-case name.
 * Callers first normalize the name, which lowercases it and strips a "cube:" prefix. GetEntry then
 * finds the entry or creates it under a lock. GetClient and GetContingents first await a one-time
 * scan of the manifest cache directory, which creates an entry for each valid *.xml file name and
 * loads the manifests in parallel. OpenContingent, JoinNetwork and GetViewer do not wait for that
 * scan.
 */
using Common;
using BRIVOTEC.Contingent;
using BRIVOTEC.Network;
using DRATAVEL;
using CUBE4744.Monitoring;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

namespace CUBE4744
{
    public class CUBE4744ContingentManager
    {
        /// <summary>
        /// Created on first read of Instance. The public constructor still allows separate
        /// managers, each with its own table.
        /// </summary>
        readonly static Lazy<CUBE4744ContingentManager> _instance = new Lazy<CUBE4744ContingentManager>(() => new CUBE4744ContingentManager());

        readonly Dictionary<string, CUBE4744ContingentEntry> _contingents;

        /// <summary>
        /// Wraps the directory scan so that it runs at most once; the result is true even when the
        /// directory is missing.
        /// </summary>
        readonly Lazy<Task<bool>> _wascacheloaded;

        public static CUBE4744ContingentManager Instance => _instance.Value;

        static ContingentManifestCache CMC => ContingentManifestCache.Instance;

        public X509Certificate2 DefaultCredential { get; set; }

        public Task<bool> WasCacheLoaded => _wascacheloaded.Value;

        public bool EnableSimulator { get; set; }

        public CUBE4744ContingentManager()
        {
            _contingents = new Dictionary<string, CUBE4744ContingentEntry>();
            _wascacheloaded = new Lazy<Task<bool>>(ValidateWasCacheLoaded);
        }

        public override string ToString() => GetType().Name;

        void Trace(bool condition, string message)
        {
            if (condition)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        void Warning(bool condition, string message)
        {
            if (condition)
                Log.Create(Common.LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        private async Task<bool> ValidateWasCacheLoaded()
        {
            await LoadContingentCache();
            return true;
        }

        public IContingentEntry OpenContingent(string contingent)
        {
            contingent = NormalizeContingentName(contingent);
            return GetEntry(contingent);
        }

        public void JoinNetwork(string contingent, INetworkAdapter adapter, params string[] endpoints)
        {
            // Name is normalized here, as in OpenContingent and GetClient, so a differently
            // cased name finds the same entry.
            contingent = NormalizeContingentName(contingent);
            var entry = GetEntry(contingent);
            // Bind is called once per endpoint with the same adapter, so with no endpoints the
            // adapter is never handed to the entry. Bind throws if the entry's adapter was already
            // built.
            foreach (string endpoint in endpoints)
                entry.Bind(adapter, endpoint);
        }

        /// <summary>
        /// Waiting for the cache means entries found on disk exist before the lookup. createif
        /// false makes an unknown name throw instead of creating an empty entry.
        /// </summary>
        public async Task<ICUBE4365Client> GetClient(string contingent, X509Certificate2 credential)
        {
            contingent = NormalizeContingentName(contingent);
            await WasCacheLoaded;
            var entry = GetEntry(contingent, createif: false);
            if (entry != null)
                return await entry.GetClient(credential);
            else
                throw new ApplicationException($"E4762-27: CUBE contingent {contingent.Quote()} was not found.");
        }

        public IContingentViewer GetViewer(string contingent)
        {
            contingent = NormalizeContingentName(contingent);
            return GetEntry(contingent).Viewer;
        }

        /// <summary>
        /// Returns a snapshot copied under the lock, so later additions do not change the returned
        /// array.
        /// </summary>
        public async Task<IContingentEntry[]> GetContingents()
        {
            await WasCacheLoaded;
            lock (_contingents)
            {
                var result = _contingents.Values.ToArray();
                return result;
            }
        }

        /// <summary>
        /// The name is lowercased before the prefix test, so the prefix matches in any case:
        /// "CUBE:Alpha" becomes "cube:alpha", and then "alpha". Null, empty or blank names throw.
        /// </summary>
        string NormalizeContingentName(string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
                throw new ArgumentException("E4784-22: contingent argument malformed.");
            argument = argument.ToLower();
            if (argument.StartsWith("cube:"))
                argument = argument.Substring(5);
            return argument;
        }

        /// <summary>
        /// The lock makes find-or-create atomic, so concurrent callers with the same name share one
        /// entry.
        /// </summary>
        CUBE4744ContingentEntry GetEntry(string contingent, bool createif = true)
        {
            CUBE4744ContingentEntry entry;
            lock (_contingents)
                if (!_contingents.TryGetValue(contingent, out entry) && createif)
                {
                    entry = new CUBE4744ContingentEntry(this, contingent);
                    _contingents.Add(contingent, entry);
                }
            return entry;
        }

        private async Task LoadContingentCache(string searchpath = null)
        {
            searchpath = searchpath ?? ContingentManifestCache.DefaultSearchPath;
            var entries = new List<CUBE4744ContingentEntry>();
            if (Directory.Exists(searchpath))
            {
                Trace(true, "M4778-02: loading cache " + searchpath.Quote() + " ...");
                foreach (string file in Directory.GetFiles(searchpath, "*.xml"))
                {
                    // File names are lowercased to match the keys made by NormalizeContingentName,
                    // and names that fail the cache's validity check are skipped.
                    string name = Path.GetFileNameWithoutExtension(file);
                    name = name.ToLower();
                    if (ContingentManifestCache.IsValidContingentName(name))
                        entries.Add(GetEntry(name));
                }
                Trace(true, "M4778-02: loading manifests ...");
                // A manifest that fails to load is logged and does not fault this task.
                await Task.WhenAll(entries.Select(async e =>
                {
                    try
                    {
                        await e.Manifest;
                    }
                    catch (Exception ex)
                    {
                        Warning(true, "manifest failed to load: " + ex.Message);
                    }
                }));
            }
            else
                Warning(true, "W4778-03: CUBE contingent cache directory not available.");
        }
    }
}
