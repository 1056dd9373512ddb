/*
 * ReplicationRecord subtype with fields for a start and end time, a policy key, an item key and an
 * item kind.
 */
namespace DRATAVEL.Replication.Data
{
    public class RetentionReplicationRecord : ReplicationRecord
    {
        public System.DateTime StartTime;
        public System.DateTime EndTime;
        public byte[] PolicyKey;
        public byte[] ItemKey;
        public int ItemKind;
    }
}
