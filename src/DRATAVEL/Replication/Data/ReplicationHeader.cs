/*
 * Frame record that opens a replication frame: storage key and RID, effectiveness flags, the RTS
 * bounds, content length and checksum, and the number of header records.
 */
using System;

namespace DRATAVEL.Replication.Data
{
    public class ReplicationHeader : ReplicationFrameRecord
    {
        public byte[] StorageKey;
        public int RID;
        public bool IsEffective;
        public bool IsFirstHeader;
        public DateTime AfterRTS;
        public long FrameContentLength;
        public DateTime LastRTS;
        public byte[] FrameContentChecksum;
        public int NumberOfHeaderRecords;
    }
}
