using System;

namespace BRIVOTEC.Consensus.Data.Persistent
{
    /// <summary>
    /// What the node's database holds of the node itself: its last master-list time and routing.
    /// </summary>
    public class ConsensusNodeSetupData
    {
        public DateTime LastRTS;
        public long RoutingVersion;
        public long NumberOfKeys;
    }
}
