using System.Collections.Generic;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// The routing vectors of the contingent's nodes, by address, and the candidates closest to a
    /// consensus key.
    /// </summary>
    public interface IContingentRoutingTable
    {
        int NumberOfRoutes { get; }
        /// <summary>
        /// Stores the route; the result tells whether it changed the table.
        /// </summary>
        bool UpdateRoute(NetworkAddress address, RoutingVector route);
        IEnumerable<Candidate> GetCandidates(ConsensusKey key);
        RoutingVector GetRoute(NetworkAddress address);
    }
}
