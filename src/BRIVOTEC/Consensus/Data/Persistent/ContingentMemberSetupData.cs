using System;

using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Data.Persistent
{
    /// <summary>
    /// A contingent member as the node's database keeps it.
    /// </summary>
    public class ContingentMemberSetupData
    {
        public NetworkAddress LNA;
        public ContingentNodeState State;
        public DateTime LastModified;
        public long RoutingVersion;
        public long NumberOfKeys;
        public byte[] SubjectPublicKeyInfo;
        public string NetworkName;
        public string AlgorithmOID;
        public int KeyBitSize;
    }
}
