/*
 * Replication payload for one user's privilege entry, with its creation time.
 */
using System;

namespace DRATAVEL.Replication.Data
{
    public class AccessControlReplicationRecord : ReplicationRecord
    {
        public string UserName;
        public int Privilege;
        public DateTime CreatedTime;
    }
}
