using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace BRIVOTEC.Consensus
{
    /// <summary>
    /// Implements a very simple routing table based on consensus network address.
    /// </summary>
    /// <remarks>
    /// This routing table only considers proximity of the consensus addresses with regard
    /// to the consensus key. It ignores network distance.
    /// </remarks>
    internal class ContingentRoutingTable
        : IContingentRoutingTable
    {
        private readonly Dictionary<NetworkAddress, RoutingVector> _routes;
        public string Tag;

        public ContingentRoutingTable()
        {
            _routes = new Dictionary<NetworkAddress, RoutingVector>();
        }

        public IEnumerable<NetworkAddress> Addresses => GetAddresses();

        public IEnumerable<RoutingRecord> AllRoutes => GetAllRoutes();

        public int NumberOfRoutes => _routes.Count;

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(ContingentRoutingTable));

        public override string ToString() => $"CURT({Tag})";

        private void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(LogSeverity.Verbose)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Inserts a new routing vector for an address.
        /// </summary>
        /// <remarks>
        /// If the address is already present, the routing vector
        /// is updated only if the new vector has a higher version.
        /// </remarks>
        /// <param name="address">an address</param>
        /// <param name="route">a route vector for the indicated address</param>
        /// <returns>true if the route was inserted or updated</returns>
        public bool UpdateRoute(NetworkAddress address, RoutingVector route)
        {
            bool result = false;

            // All access to _routes goes through this lock, since the dictionary itself is not
            // thread safe.
            lock (_routes)
            {
                bool update = _routes.TryGetValue(address, out var routing);

                // An equal version does not replace the stored vector; for example a stored
                // version 3 is replaced by version 4 but not by another version 3.
                bool overwrite = update && routing.Version < route.Version;

                if (!update || overwrite)
                {
                    _routes[address] = route;

                    result = true;

                    // The message says "inserted" when the address was new and "updated" when a
                    // newer version replaced an older one.
                    Trace(Verbose, $"M4735-14: CRT route {address.ToPrintableString()} {(!overwrite ? "inserted" : "updated")} " +
                        $"[{route.Version,4}:{route.Quotient,4}], now {_routes.Count} routes.", Log.GetStackTrace());
                }
            }

            return result;
        }

        public IEnumerable<Candidate> GetCandidates(ConsensusKey key)
        {
            List<Candidate> candidates;

            lock (_routes)
            {
                candidates = new List<Candidate>();

                foreach (var entry in _routes)
                {
                    candidates.Add(ConsensusCycleOperations.GetCandidate(entry.Key, entry.Value, key));
                }
            }

            // Sorting happens outside the lock on a private copy, so writers are not blocked by
            // the ordering; the highest score comes first.
            candidates = candidates.OrderByDescending(e => e.Score).ToList();

            return candidates;
        }

        public RoutingVector GetRoute(NetworkAddress address)
        {
            RoutingVector route;

            lock (_routes)
            {
                // Returns the default RoutingVector value when the address has no route.
                _routes.TryGetValue(address, out route);
            }

            return route;
        }


        private IEnumerable<NetworkAddress> GetAddresses()
        {
            lock (_routes)
            {
                // A copy is returned so callers can enumerate without holding the lock or seeing
                // later changes.
                return _routes.Keys.ToList();
            }
        }

        private IEnumerable<RoutingRecord> GetAllRoutes()
        {
            lock (_routes)
            {
                return _routes.Select(r => new RoutingRecord { Address = r.Key, Routing = r.Value }).ToList();
            }
        }
    }
}
