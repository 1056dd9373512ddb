using System.Collections.Generic;
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Cube.Interface.Quotas;
using Cube.Interface.Routing;

namespace Cube.Interface.Consensus
{
    /// <summary>
    /// Caches the routing vector of an entry.
    /// </summary>
    public interface IRoutingSelectorCache {
        Cube.Consensus.Vector RoutingVector { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IRoutingTable
    ///
    /// <summary>
    /// Provides the contract for the quorum routing table.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IRoutingTable: IEnumerable<IRoutingEntry> {
        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the number of consensus nodes listed in the table.
        /// </summary>
        int NumberOfConsensusNodes { get; }

        /// <summary>
        /// Addresses and RoutingEntries are read-only views of the table.
        /// </summary>
        IReadOnlyList<Address> Addresses { get; }

        IReadOnlyList<IRoutingEntry> RoutingEntries { get; }

        /// <summary>
        /// The return value reports whether the route was added.
        /// </summary>
        bool AddRoute(IRoutingEntry route);

        /// <summary>
        /// Follows the usual Try pattern.
        /// </summary>
        bool TryGetEntry(Address address, out IRoutingEntry entry);

        string ToDebugString();
    }
}
