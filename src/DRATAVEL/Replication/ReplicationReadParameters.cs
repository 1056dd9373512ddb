/*
 * Query settings for a replication read: a record limit, the entity kind and key, an RTS window
 * and a RID.
 */
using System;
using DRATAVEL.Data;

namespace DRATAVEL.Replication
{
    public class ReplicationReadParameters
    {
        public int MaxCount;
        
        public ReplicationEntityKind EntityKind;

        public byte[] EntityKey;
        
        public DateTime RTSAfter;
        
        public DateTime RTSBefore;
        
        public int RID;
    }
}
