using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Common;

using Cube.Interface.Consensus;
using Cube.Exceptions;
using Cube.Interface.Network;
using Cube.Interface.Certificates;
using Cube.Interface;
using Cube.Extensions;

namespace Cube.Consensus.Routing
{
    /// <summary>
    /// The Consensus Routing Table (CRT) allows a node to determine which other nodes to connect to.
    /// </summary>
    /// <remarks>
    /// 3.1.2.4 The Consensus Algorithm describes the design of the CRT.
    /// </remarks>
    public class ConsensusRoutingTable : IRoutingTable, IEnumerable<IRoutingEntry>
    {
        #region Private fields

        /// <summary>
        /// Guard for the collections in this class.
        /// </summary>
        private readonly object _syncroot = new object();

        /// <summary>
        /// The routing entries by address.
        /// </summary>
        private readonly Dictionary<Address, IRoutingEntry> _table;

        /// <summary>
        /// The node owning the routing table. Can be null in simulation tests.
        /// </summary>
        /// <remarks>
        /// Can be an object of type INode or Address.
        /// </remarks>
        private readonly object _node;

        /// <summary>
        /// The space size in bits.
        /// </summary>
        private readonly int _bitness;

        #endregion

        #region IReadOnlyRoutingTable

        /// <summary>
        /// Gets the number of bits in the CUBE address space.
        /// </summary>
        public int Bitness => _bitness;

        /// <summary>
        /// Gets the number of routing entries.
        /// </summary>
        public int Count => _table.Count;

        /// <summary>
        /// Gets the local node address.
        /// </summary>
        public Address LocalAddress
        {
            get
            {
                // An INode owner is checked first, so the table works both for a full node and for
                // the address-only simulation constructor.
                if (_node is INode node)
                    return node.Address;
                if (_node is Address addr)
                    return addr;

                // Only reachable if _node is neither type; the constructors never store null, so
                // it signals an unexpected owner type.
                throw new ArgumentException("E3245-03: CUBE routing CRT bad node-type.");

            }
        }

        /// <summary>
        /// Gets the all addresses.
        /// </summary>
        public IReadOnlyList<Address> Addresses
        {
            get
            {
                // Returns a copied list under the lock, so callers can iterate while other threads
                // add routes.
                lock (_syncroot)
                    return _table.Keys.ToList();
            }
        }

        /// <summary>
        /// Gets the all routing entries.
        /// </summary>
        public IReadOnlyList<IRoutingEntry> RoutingEntries
        {
            get
            {
                lock (_syncroot)
                    return _table.Values.ToList();
            }
        }

        /// <summary>
        /// Gets the number of consensus nodes.
        /// </summary>
        /// <remarks>
        /// Supports NodeContingentException. This property is for testing only..
        /// </remarks>
        public int NumberOfConsensusNodes
        {
            get
            {
                // Goes through RoutingEntries, so it counts a snapshot; entries without a
                // certificate are never counted.
                return RoutingEntries.Where(r => r.Certificate != null && r.Certificate.ServiceLevel.IsConsensusMember()).Count();
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the ConsensusRoutingTable class.
        /// </summary>
        /// <remarks>
        /// Most nodes have a 256bit MCP certificate as full services nodes.
        /// </remarks>
        private ConsensusRoutingTable()
        {
            _table = new Dictionary<Address, IRoutingEntry>();
        }

        /// <summary>
        /// Initializes a new instance of the ConsensusRoutingTable class.
        /// </summary>
        /// <param name="node">Local node with (at least) inited KeySet.</param>
        /// <remarks>
        /// Most nodes have a 256bit MCP certificate as full services nodes.
        /// </remarks>
        public ConsensusRoutingTable(INodeWithKeySet node) :
            this()
        {
            // A null node is rejected here, so LocalAddress can rely on _node being set.
            _node = node ?? throw new ArgumentException();
            _bitness = node.Settings.Bitness;
        }

        /// <summary>
        /// Minimalistic constructor for use in SimulationConsensusRouter.
        /// </summary>
        /// <param name="address"></param>
        public ConsensusRoutingTable(Address address, IContingentSettings settings) :
            this()
        {
            // Same null guard as the node constructor; this table has no owner to notify in
            // AddRoute.
            _node = address ?? throw new ArgumentException();
            _bitness = settings.Bitness;
        }

        #endregion

        #region IRoutingTable

        /// <summary>
        /// Adds a new route to add.
        /// </summary>
        /// <param name="route">Route to add.</param>
        /// <returns>False if route wasn't added.</returns>
        /// <remarks>
        /// The CRT can be updated using route information from incoming messages.
        /// The Generation property shall be used to determine if a COT update is required. The entry is added
        /// if the Generation number is higher the the one already in the table.
        /// </remarks>
        public bool AddRoute(IRoutingEntry route)
        {
            bool added;
            // Null routes are refused silently rather than throwing, so callers can pass unchecked
            // message data.
            if (route == null)
                added = false;
            else if ((object)route == _node || route.Address == LocalAddress)
                added = false; // Don't add local address.
            else
            {
                // Runs outside the lock and throws on a missing or invalid certificate, so a bad
                // route raises an exception rather than returning false.
                ValidateRouteToBeAdded(route);

                lock (_syncroot)
                {
                    // Find current entry for address (if any).
                    bool replace = true;
                    // An equal generation is treated as not newer and keeps the existing entry;
                    // only a strictly higher generation replaces it.
                    if (_table.TryGetValue(route.Address, out IRoutingEntry existing))
                    {
                        // There is a previously existing route.
                        if (existing.Generation < route.Generation)
                        {
                            // The new route has a higher generation and is to preferred over the previous route.
                            replace = true;
                        }
                        else
                        {
                            // Don't update the CRT.
                            // This is probably a direct response to a KeepAlive request or a reverse COT shunt.
                            replace = false;
                        }
                    }

                    if (replace)
                    {
                        // Runs before the store, so the stored entry may share the old certificate
                        // object when the certificate bytes are equal.
                        TryReuseCertificate(route, existing);
                        _table[route.Address] = route;
                        added = true;
                    }
                    else
                        added = false;
                }
            }

            // The notification is raised outside the lock so a handler can call back into the
            // table without deadlocking.
            if (added && _node is IRoutingTableNotify notify)
                notify.OnRouteUpdated(this, route);

            return added;
        }

        /// <summary>
        /// Gets the routing entry for the specified address.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public bool TryGetEntry(Address a, out IRoutingEntry entry)
        {
            lock (_syncroot)
                return _table.TryGetValue(a, out entry);
        }

        /// <summary>
        /// Returns a nicely formatted list of table entries.
        /// </summary>
        /// <remarks>
        /// Enables testing and debugging without depending on internal structure,
        /// nor by using reflection.
        /// </remarks>
        /// <returns></returns>
        public string ToDebugString()
        {
            var sb = new StringBuilder();
            lock (_syncroot)
            {
                foreach (var kvp in _table)
                {
                    // Type names are padded to 30 characters to line up the debug output columns.
                    sb.AppendLine(kvp.Key.To7String() + " " + kvp.Value.GetType().Name.SQLIDQuote().PadRight(30));
                }
            }

            return sb.ToString();
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Returns an enumerator over a snapshot of the routing entries.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IRoutingEntry> GetEnumerator()
        {
            // Create a snapshot of the entries inside the lock.
            lock (_syncroot)
                return _table.Values.ToList().GetEnumerator();
        }

        /// <summary>
        /// Required by the generic interface.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_syncroot)
                return _table.Values.ToList().GetEnumerator();
        }
        #endregion

        #region Privates

        /// <summary>
        /// Reuse any existing certificate. (And keep the number of certificates in memory low.)
        /// </summary>
        /// <param name="route"></param>
        /// <param name="existing"></param>
        private void TryReuseCertificate(IRoutingEntry route, IRoutingEntry existing)
        {
            // Only byte-identical certificate data is reused; any difference keeps the certificate
            // carried by the new route.
            if (route.Certificate != null &&
                existing != null &&
                existing.Certificate != null &&
                ByteArrayComparer.CompareS(route.Certificate.CertificateData, existing.Certificate.CertificateData) == 0)
            {
                // Keep the same certificate object as before.
                route.Certificate = existing.Certificate;
            }
        }

        /// <summary>
        /// Validate the new entry before adding.
        /// </summary>
        /// <param name="route"></param>
        private void ValidateRouteToBeAdded(IRoutingEntry route)
        {
            // A missing certificate gets its own error code, separate from one that fails
            // validation.
            if (route.Certificate == null)
                throw new CertificateValidationException("E2820-20: CUBE route certificate required.", null);

            if (!ValidateCertificate(route.Certificate))
                throw new CertificateValidationException("E2820-21: CUBE route certificate [" + route.Certificate?.ToString() + "] invalid.", null);
        }

        /// <summary>
        /// Validate the certificate.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        private bool ValidateCertificate(INodeServiceCertificate certificate)
        {
            return certificate.IsValid();
        }
        #endregion
    }

}
