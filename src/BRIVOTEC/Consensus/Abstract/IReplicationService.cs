using System.Collections.Generic;

using BRIVOTEC.Network;
using DRATAVEL.Replication;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// A node's replication endpoint: routes responses to the observer that sent the request and
    /// gives access to the local replication store.
    /// </summary>
    public interface IReplicationService
    {
        void RegisterRequest(Message message, IReplicationObserver observer);
        IEnumerable<Message> ReceiveMessage(Message message);
        IReplicationWriter GetReplicationWriter();
        IReplicationReader GetReplicationReader();
    }
}
