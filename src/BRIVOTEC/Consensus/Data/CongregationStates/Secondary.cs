/*
 * Master-list state built from a master message. Besides the list, it keeps that message's
 * LastModified time, fixed at construction.
 */
using System;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;

namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class Secondary : ConsensusStateWithMasterList
    {
        public DateTime LastModified { get; }

        public Secondary(MasterMessage master)
            : base(master.List)
        {
            LastModified = master.LastModified;
        }
    }
}
