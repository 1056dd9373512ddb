using System;
using System.Collections.Generic;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// The congregation state of one consensus key on one node: the states heard from the other
    /// candidates, the elected master list and the replication times.
    /// </summary>
    public interface IDistributedState
    {
        ConsensusKey Key { get; }
        IConsensusNode Node { get; }
        CongregationState State { get; }
        MasterList MasterList { get; }
        bool IsExpired { get; }
        double LocalScore { get; }
        DateTime LastModifiedLocal { get; }
        DateTime LastModifiedMaster { get; }
        DateTime LastModifiedAttachment { get; }
        ReportCollection Reports { get; }
        CongregationToken[] Tokens { get; }
        RoutingRecord[] Routing { get; }
        NetworkAddress[] Waiters { get; }

        void Acquire();
        List<Message> Release();
        bool CheckAvailable(NetworkAddress address);
        DateTime GetLastModified(NetworkAddress member);
        CongregationToken GetOwnToken();
        void ReceiveInsert(InsertRequest insert);
        void ReceiveCongregate(CongregateMessage congregate);
        void ReceiveMaster(MasterMessage master);
        void ReceiveReport(Report report);
        void UpdateLastModifiedAttachment(DateTime lastrts);
        void SynchronizeComplete();
    }
}
