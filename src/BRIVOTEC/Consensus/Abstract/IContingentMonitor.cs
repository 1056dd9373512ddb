using System.Collections.Generic;

using BRIVOTEC.Contingent;
using BRIVOTEC.Network;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// Tracks every node of one named contingent and the group-wide status and synchronization
    /// flags.
    /// </summary>
    public interface IContingentMonitor
    {
        string ContingentName { get; }
        IEnumerable<IContingentNodeMonitor> Nodes { get; }
        bool IsStatusPending { get; }
        bool IsSynchronized { get; }
        int NumberOfConsensusNodes { get; }
        /// <summary>
        /// The nodes that form the contingent's clique of mutually trusting consensus nodes.
        /// </summary>
        IReadOnlyCollection<IContingentNodeMonitor> Members { get; }
        /// <summary>
        /// Identifies the current set of members.
        /// </summary>
        byte[] SOCMID { get; }
        /// <summary>
        /// Returns the monitor for the node at this address, created on first request when the
        /// disposition admits the node, else null.
        /// </summary>
        IContingentNodeMonitor GetNodeGuard(NetworkAddress address, GuardDisposition disposition = GuardDisposition.Unspecified);
    }
}
