/*
 * Lists eight replication types in a private static readonly array fixed at class initialization:
 * the certificate cache interface, replication writer and reader, backup file, backup operations,
 * file container and two jobs.
 */
using System;
using DRATAVEL.Replication.Jobs;
using DORLERIA;
using DRATAVEL.Security;
using DRATAVEL.Replication;
using DRATAVEL.Replication.Targets;

namespace DRATAVEL.Configuration.Components
{
    internal class DRATAVEL_REPLICATION_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[]
        {
            typeof(IRepositoryCertificateCache),
            typeof(CUBE4456ReplicationWriter),
            typeof(CUBE4456ReplicationReader),
            typeof(CUBE4711BackupFile),
            typeof(BackupOperations),
            typeof(FileReplicationContainer),
            typeof(BackupReplicationJob),
            typeof(BackupTriggerJob),
        };
    }
}
