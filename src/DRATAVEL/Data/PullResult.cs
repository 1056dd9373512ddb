using DRATAVEL.Replication;

namespace DRATAVEL.Data
{
    /// <summary>
    /// PULL result: the records read when the destination is the response itself.
    /// </summary>
    public class PullResult
    {
        public ReplicationReadResult ReadResult;
    }
}
