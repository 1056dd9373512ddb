/*
 * Master-list state created directly from a given list, not from a message.
 */
using BRIVOTEC.Consensus.Data;

namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class Master : ConsensusStateWithMasterList
    {
        public Master(MasterList ml)
            : base(ml)
        {
        }
    }
}
