using System;
using System.Collections.Generic;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Data
{
    // consensus cycles are created from candidate multisets
    class CycleParameters
    {
        /// <summary>
        /// Required nodes and an availability test restrict which addresses may be chosen.
        /// </summary>
        public int Redundancy;
        public IEnumerable<NetworkAddress> RequiredNodes;
        public Func<NetworkAddress, bool> IsAvailable;
    }
}
