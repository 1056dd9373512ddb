/*
 * Result of a replication read: the header and trailer that frame the returned records, plus a RID
 * and an RTS.
 */
using System;
using System.Collections.Generic;
using DRATAVEL.Replication.Data;

namespace DRATAVEL.Replication
{
    public class ReplicationReadResult
    {
        public ReplicationHeader Header;

        public List<ReplicationRecord> Records;

        public ReplicationTrailer Trailer;

        public int RID;

        public DateTime RTS;
    }
}
