using System.Collections.Generic;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// Keeps track of the consensus keys a node holds and picks the ones due for a refresh insert.
    /// </summary>
    public interface IRefreshMonitor
    {
        double RefreshRate { get; set; }
        void Captured(MasterList ml, double score, int position);
        void Detected(Data.Persistent.ConsensusKeySetupData data);
        void Discarded(ConsensusKey key);
        void LoadingCompleted(NetworkAddress address, RoutingVector routing);
        IEnumerable<ConsensusKey> GetNextConsensusKeysToRefresh();
    }
}
