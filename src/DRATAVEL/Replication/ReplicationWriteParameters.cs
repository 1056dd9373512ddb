/*
 * Input to a replication write: the list of records to send.
 */
using System.Collections.Generic;

namespace DRATAVEL.Replication
{
    public class ReplicationWriteParameters
    {
        public List<ReplicationRecord> Records;
    }
}
