/*
 * Completed state built from a master message, keeping only its master list.
 */
using BRIVOTEC.Consensus.Messages;

namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class Discarded : ConsensusStateCompleted
    {
        public Discarded(MasterMessage master)
            : base(master.List)
        {
        }
    }
}
