/*
 * Header record of a backup file: creator, machine, creation time, format number and storage
 * identifier.
 */
using System;

namespace DRATAVEL.Replication.Data
{
    public class BackupFileHeader: ReplicationRecord
    {
        public string CreatorID;

        public DateTime CreationTime;

        public int Format;

        public byte[] StorageIdentifier;

        public string MachineName;
    }
}
