/*
 * Marker subtype of ReplicationRecord that declares no fields of its own.
 */
namespace DRATAVEL.Replication.Data
{
    public class CertificateReplicationRecord : ReplicationRecord
    {
    }
}
