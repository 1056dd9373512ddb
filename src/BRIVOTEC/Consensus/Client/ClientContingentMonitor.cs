/*
 * Tracks known client nodes in an address-keyed dictionary of NodeEntry objects, taking a lock on
 * that dictionary for every lookup, insert and snapshot. GetNodeEntry can add an entry on first
 * request, GetContingentNodes copies out the current addresses, and NodeSelect picks one address
 * at random, either from the list it is given or, when that list holds nothing usable, from all
 * known nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common.Stateful;
using BRIVOTEC.Consensus.Client.Collection;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Client
{
    internal class ClientContingentMonitor : StatefulObject
    {
        private readonly Dictionary<NetworkAddress, NodeEntry> _nodes;

        public int Count => _nodes.Count;
        public Random Random
        {
            get;
        }

        public ClientContingentMonitor()
        {
            _nodes = new( );
            Random = new( );
        }

        public NodeEntry GetNodeEntry(NetworkAddress address, bool createif )
        {
            NodeEntry result;
            lock (_nodes)
            {
                // The non-short-circuit & means TryGetValue always runs; on a miss with createif
                // false, result is left null and returned as such.
                if (!_nodes.TryGetValue(address, out result) & createif)
                {
                    result = new(address);
                    _nodes.Add(address, result);
                    Trace(true, $"M5215-08: CUBE client node {address.ToPrintableString( )} added.");
                }
            }
            return result;
        }

        public NetworkAddress[] GetContingentNodes()
        {
            lock( _nodes )
                return _nodes.Select( p => p.Key ).ToArray( );
        }

        public NetworkAddress NodeSelect(params NetworkAddress[] addresses)
        {
            lock (_nodes)
            {
                addresses = addresses.OfType<NetworkAddress>().ToArray();
                // Null elements are dropped first, so a list holding only nulls falls back to
                // every known address, just as an empty call does; with no known nodes the array
                // stays empty, Random.Next(0, 0) returns 0 and the indexing below throws.
                addresses = addresses.Length == 0 ? _nodes.Keys.ToArray() : addresses;
            }
            var index = Random.Next(0, addresses.Length);
            var result = addresses[index];
            return result;
        }
    }

}
