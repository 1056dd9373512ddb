/*
 * Abstract root of the replication record types; it declares no members.
 */
namespace DRATAVEL.Replication
{
    public abstract class ReplicationRecord
    {
        protected ReplicationRecord()
        {
        }
    }
}
