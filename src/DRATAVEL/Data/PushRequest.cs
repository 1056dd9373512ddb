using DRATAVEL.Replication;

namespace DRATAVEL.Data
{
    /// <summary>
    /// PUSH request: replication records to write into the repository, read from the Source URI
    /// ("file:" a backup file) or, for "input:", given in Records.
    /// </summary>
    public class PushRequest
    {
        public string Source;

        public ReplicationWriteParameters Records;
    }
}
