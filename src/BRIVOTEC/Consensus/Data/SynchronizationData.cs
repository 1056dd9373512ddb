using System;

namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// Result of a synchronization run: the consensus keys the requesting member lost and the
    /// latest master-list timestamp the run covered.
    /// </summary>
    public class SynchronizationData
    {
        public ConsensusKey[] LostConsensusKeys;
        public DateTime LastTimestamp;
    }
}
