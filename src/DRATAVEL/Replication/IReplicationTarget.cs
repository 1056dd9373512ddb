using System.Threading.Tasks;

namespace DRATAVEL.Replication
{
    /// <summary>
    /// Where a PULL writes the records it read.
    /// </summary>
    public interface IReplicationTarget
    {
        Task Write(ReplicationReadResult repldata);
    }
}
