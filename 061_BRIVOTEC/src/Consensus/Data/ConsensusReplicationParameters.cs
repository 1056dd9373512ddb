using System;

namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// Plain carrier of replication request fields.
    /// </summary>
    public class ConsensusReplicationParameters
    {
        public int Action;
        public byte[] ConsensusKey;
        public DateTime RTSAfter;
        public DateTime RTSBefore;
        public int NumberOfRecords;
        /// <summary>
        /// Echoed by the result object for matching.
        /// </summary>
        public int RID;

        public ConsensusReplicationParameters()
        {
        }
    }
}
