/*
 * Abstract base that sets frame delimiters, such as the header and trailer, apart from ordinary
 * replication records.
 */
namespace DRATAVEL.Replication
{
    public abstract class ReplicationFrameRecord : ReplicationRecord
    {
        protected ReplicationFrameRecord()
        {
        }
    }
}
