/*
 * Base for states that end with a master list, which is stored read-only at construction.
 */
using BRIVOTEC.Consensus.Data;

namespace BRIVOTEC.Consensus.Data
{
    internal abstract class ConsensusStateCompleted : CongregationState
    {
        #region Public properties
        public MasterList ML { get; }
        #endregion

        public ConsensusStateCompleted(MasterList ml)
        {
            ML = ml;
        }
    }
}
