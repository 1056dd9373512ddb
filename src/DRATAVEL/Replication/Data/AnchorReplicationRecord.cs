/*
 * Replication payload naming an anchor by key, with a content length and an RTS.
 */
using System;

namespace DRATAVEL.Replication.Data
{
    public class AnchorReplicationRecord : ReplicationRecord
    {
        public byte[] AnchorKey;
        public long ContentLength;
        public DateTime RTS;
    }
}
