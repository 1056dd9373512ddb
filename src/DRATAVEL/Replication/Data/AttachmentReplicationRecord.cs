/*
 * Replication payload binding content to an anchor: both keys, type, index, insert, update and
 * delete times, and optional content bytes.
 */
using System;

namespace DRATAVEL.Replication.Data
{
    public class AttachmentReplicationRecord : ReplicationRecord
    {
        public byte[] AnchorKey;
        public byte[] ContentKey;
        public string ContentType;
        public string ContentIndex;
        public DateTime InsertTime;
        public DateTime UpdateTime;
        public DateTime DeleteTime;
        public byte[] Content;
    }
}
