using System;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// What a replication observer sees of its node and distributed state: the master list and
    /// the last-modified times taken when the run began.
    /// </summary>
    public interface IReplicationContext
    {
        IBRIVOTECDA Database { get; }
        DateTime LMA { get; }
        DateTime LMM { get; }
        NetworkAddress LocalAddress { get; }
        MasterList MasterList { get; }
        IReplicationService Replication { get; }
        void Send(Message message);
    }
}
