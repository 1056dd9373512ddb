using BRIVOTEC.Consensus.Data;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// The distributed states a node holds, one per consensus key.
    /// </summary>
    public interface IDistributedStateCache
    {
        IDistributedState Acquire(ConsensusKey key);
    }
}
