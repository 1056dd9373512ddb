/*
 * Keeps one shared monitor entry per client IP string, creating it on first lookup and returning
 * that same entry for every later lookup of the same string.
 */
using System;
using System.Collections.Generic;
using Common;
using Communication.Interfaces;

namespace Communication.Monitoring
{
    public class NetworkClientBlacklist
    {
        /// <summary>
        /// Lazy creates the shared Instance once, on first access.
        /// </summary>
        private static readonly Lazy<NetworkClientBlacklist> _instance =
            new Lazy<NetworkClientBlacklist>(() => new NetworkClientBlacklist());

        private readonly Dictionary<string, NetworkClientEntry> _ipmap;

        public NetworkClientBlacklist() { _ipmap = new Dictionary<string, NetworkClientEntry>(); }

        public INetworkClientMonitor Lookup(string clientip) { return GetEntry(clientip); }

        public static NetworkClientBlacklist Instance => _instance.Value;

        private NetworkClientEntry GetEntry(string clientip)
        {
            NetworkClientEntry entry;
            // Dictionary is not thread-safe, so lookup and insert share one lock; a null IP makes
            // the dictionary throw.
            lock (_ipmap) {
                if(!_ipmap.TryGetValue(clientip, out entry)) {
                    entry = new NetworkClientEntry(clientip);
                    _ipmap.Add(clientip, entry);
                }
            }

            return entry;
        }
    }
}
