/*
 * Wraps a Master state and exposes that state's master list through IConsensusStateWithMasterList,
 * reading it on each access rather than copying it.
 */
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class SynchronizeMaster : CongregationState, IConsensusStateWithMasterList
    {
        public Master MasterToBe { get; }

        public MasterList ML => MasterToBe.ML;

        public SynchronizeMaster(Master mastertobe)
        {
            MasterToBe = mastertobe;
        }
    }
}
