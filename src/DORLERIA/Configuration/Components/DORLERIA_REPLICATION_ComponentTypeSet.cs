/*
 * Lists the replication, publication and security types that belong to this component, handed out
 * through Common.ITypeSet. The list is one static array built once when the class is first used.
 */
using System;
using System.Collections.Generic;

using DORLERIA;
using DORLERIA.Publications;
using DORLERIA.Security;
using DORLERIA.Extensions;
using DORLERIA.Replication;
using DORLERIA.Replication.Data;
using DORLERIA.Diagnostics;

namespace DORLERIA.Configuration.Components
{
  internal class DORLERIA_REPLICATION_ComponentTypeSet : Common.ITypeSet
  {
    /// <summary>
    /// Returns the shared static array itself, not a copy, so every call yields the same instance.
    /// </summary>
    public IEnumerable<Type> GetTypes() => _types;

    /// <summary>
    /// The array mixes concrete classes with the ITrustMonitor interface; order is as written here
    /// and nothing removes duplicates.
    /// </summary>
    private static readonly Type[] _types = new[]
    {
      typeof( DORLERIAReplicationDA ),
      typeof( DORLERIACollectionReplicator ),
      typeof( ReplicationDataSerializer ),
      typeof( ReplicationBindParameters ),
      typeof( PublishTask ),
      typeof( SearchTask ),
      typeof( DetachTask ),
      typeof( DORLERIASecurityOperations ),
      typeof( PublicationCache ),
      typeof( PublicationCacheManifestSource ),
      typeof( PublicationChangeSetBuilder ),
      typeof( ITrustMonitor ),
      typeof( DORLERIASecurityContextExtensions ),
      typeof( IGroupSecurityFactory ),
      typeof( IGroupSecurityMapper ),
      typeof( GroupSecurityMapper ),
      typeof( PublicationProtectionExtensions ),
      typeof( ChannelNotifyTask ),
    };
  }
}
