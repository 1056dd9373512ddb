using System.Threading.Tasks;

namespace DRATAVEL.Replication
{
    /// <summary>
    /// Where a PUSH reads the records it writes.
    /// </summary>
    public interface IReplicationSource
    {
        Task<ReplicationWriteParameters> Read();
    }
}
