/*
 * Field container for a replication request: an Action code from ActionType, a key, two DateTime
 * fields named RTSAfter and RTSBefore, a record count and an RID.
 */
using System;

namespace BRIVOTEC.Consensus.Data
{
    public class ConsensusReplicationParameters
    {
        public int Action;
        public byte[] ConsensusKey;
        public DateTime RTSAfter;
        public DateTime RTSBefore;
        public int NumberOfRecords;
        public int RID;

        public ConsensusReplicationParameters()
        {
        }

        /// <summary>
        /// Values of Action; zero is no action.
        /// </summary>
        public static class ActionType
        {
            public const int Pull = 1;
            public const int Push = 2;
        }
    }
}
