using System;

namespace DORLERIA.Replication.Data
{
    /// <summary>
    /// One stream waiting for replication, as DORLERIA_P_Replication_PULL reports it. Locator is
    /// decoded from Source by the reader.
    /// </summary>
    public class StreamReplicationStatus
    {
        public DateTime ReplicationTimestamp;
        public int ContentClass; // 1: the stream is attached to the publication
        public byte[] ContentKey;
        public string Source;
        public IStreamLocator Locator;

        // authorship of the change set that holds the stream:
        public string ChangeSetIdentifier;
        public DateTime ChangeSetTime;
        public string Author;
    }
}
