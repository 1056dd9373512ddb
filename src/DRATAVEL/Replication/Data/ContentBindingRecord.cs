/*
 * Replication record pairing a machine name with a URI.
 */
namespace DRATAVEL.Replication.Data
{
    public class ContentBindingRecord : ReplicationRecord
    {
        public string MachineName;
        public string URI;
    }
}
