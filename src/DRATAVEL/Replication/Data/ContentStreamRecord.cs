/*
 * Replication record naming a content stream by key and length, without its bytes.
 */
namespace DRATAVEL.Replication.Data
{
    public class ContentStreamRecord : ReplicationRecord
    {
        public byte[] ContentKey;
        public long ContentLength;
    }
}
