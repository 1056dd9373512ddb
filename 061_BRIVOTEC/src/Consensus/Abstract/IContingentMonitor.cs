using System.Collections.Generic;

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
        /// Builds node monitors from all certificates in the store, or from a single certificate
        /// status in the overload.
        /// </summary>
        void Populate(ICertificateStore store);
        void Populate(CertificateSubjectStatus certstat);
        void ResetSynchronization();
        void Revalidate(ICertificateStore store);
        /// <summary>
        /// Returns the monitor for the node at this address.
        /// </summary>
        IContingentNodeMonitor AcquireMonitor(NetworkAddress address);
    }
}
