using System.Collections.Generic;
using System.Threading.Tasks;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// One replication run with one peer; it is handed the responses to the requests it sent.
    /// </summary>
    public interface IReplicationObserver
    {
        Task<ConsensusReplicationResult> Start();
        IEnumerable<Message> ReceiveResponse(RelayMessage message);
        void ReceiveServiceStatus(ServiceStatusMessage status);
    }
}
