using System;

namespace DRATAVEL.Replication.Data
{
    /// <summary>
    /// Replication payload for a policy: key, owner, storage group, creation and last collection
    /// times, and the BSUsed and BSPurchased counts.
    /// </summary>
    public class PolicyReplicationRecord : ReplicationRecord
    {
        public byte[] PolicyKey;
        public string PolicyOwner;
        public string StorageGroup;
        public DateTime CreatedTime;
        public DateTime LastCollected;
        public long BSUsed;
        public long BSPurchased;
    }
}
