using System;

namespace BRIVOTEC.Consensus.Data.Persistent
{
    /// <summary>
    /// A consensus key the node holds, as its database keeps it.
    /// </summary>
    public class ConsensusKeySetupData
    {
        public ConsensusKey Key;
        public DateTime MasterTS;
        public int Disposition;
    }
}
