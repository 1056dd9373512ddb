/*
 * Frame record that closes a frame, repeating the RID and the effectiveness flag together with the
 * last RTS.
 */
using System;

namespace DRATAVEL.Replication.Data
{
    public class ReplicationTrailer : ReplicationFrameRecord
    {
        public int RID;
        public DateTime LastRTS;
        public bool IsEffective;
    }
}
