using System;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Network;
using DRATAVEL.Data;
using DRATAVEL.Security;

namespace BRIVOTEC.Consensus.Database.Abstract
{
    /// <summary>
    /// The consensus node's database: its node record, contingent members, master lists and
    /// synchronization, besides the repository database it extends.
    /// </summary>
    public interface IBRIVOTECDA : IDRATAVELDA
    {
        String Tag { get; set; }
        int OpenNode(NetworkAddress address, string networkname, String keyid, Byte[] publickeyencoded, String contingent = null);
        ConsensusNodeSetupData LoadNode(NetworkAddress affected, Action<ConsensusKeySetupData> registerkey, Action<ContingentMemberSetupData> registermember = null);
        void ContingentMemberRegister(NetworkAddress activemember, ContingentMemberSetupData data);
        void LoadMasterList(NetworkAddress activemember, ConsensusKey key, Action<MasterList> registerml);
        void CaptureMasterList(NetworkAddress activemember, MasterList masterlist, Int64 routingversion, Int64 numberofkeys);
        SynchronizationData Synchronize(NetworkAddress activemember, NetworkAddress requestingmember, DateTime afterts);
        void LooseMasterList(NetworkAddress affected, ConsensusKey key);
        ConsensusReplicationStatus ReplicationStatus(byte[] consensuskey);
    }
}
