using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Replication state of a catalog or anchor.
    /// </summary>
    public class ConsensusReplicationStatus
    {
        public string EntityKind;

        public byte[] EntityKey;

        public DateTime LastModified;
    }
}
