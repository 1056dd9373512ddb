using System;
using System.Collections.Generic;

using DRATAVEL.Replication.Data;

namespace DRATAVEL.Configuration.Interfaces
{
    /// <summary>
    /// The records a backup file holds; the backup serializer numbers them in this order, so a
    /// new type goes at the end.
    /// </summary>
    public class CUBE4711ReplicationTypeSet : Common.ITypeSet
    {
        private static readonly Type[] _types = new Type[]
        {
            typeof(BackupFileHeader),
            typeof(ReplicationHeader),
            typeof(ReplicationTrailer),
            typeof(AnchorReplicationRecord),
            typeof(AttachmentReplicationRecord),
            typeof(RetentionReplicationRecord),
            typeof(SignatureReplicationRecord),
            typeof(PolicyReplicationRecord),
            typeof(AccessControlReplicationRecord),
            typeof(CertificateReplicationRecord),
            typeof(ContentReplicationRecord),
            typeof(ContentStreamRecord),
            typeof(ContentBindingRecord),
        };

        public IEnumerable<Type> GetTypes() => _types;
    }
}
