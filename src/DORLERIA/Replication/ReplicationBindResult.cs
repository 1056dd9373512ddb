/*
 * Pairs a collection manifest publication with a writable flag as public fields.
 */
using DORLERIA.Replication.Data;

namespace DORLERIA.Replication
{
    public class ReplicationBindResult
    {
        public bool IsWritable;
        public CollectionManifestPublication Manifest;
    }
}
