/*
 * Replication payload for one content item: its key, length, disposition and bytes, which may be
 * null.
 */
namespace DRATAVEL.Replication.Data
{
    public class ContentReplicationRecord : ReplicationRecord
    {
        public byte[] ContentKey;
        public long ContentLength;
        public ContentRecordDisposition Disposition;
        public byte[] Content;
    }
}
