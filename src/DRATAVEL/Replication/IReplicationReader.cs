namespace DRATAVEL.Replication
{
    /// <summary>
    /// Reads replication records from a repository database.
    /// </summary>
    public interface IReplicationReader
    {
        ReplicationReadResult ReplicationRead(ReplicationReadParameters parameters);
    }
}
