/*
 * Read-only view of one collection as exposed by the collection manager. It gives the collection's
 * numeric ID, presentation path, flags for visibility, persistence, inventory, default document or
 * application, pending deletion and mounting, and its author and security contexts. It also
 * exposes the manifest, the projector, the master repository, replication, caching status and
 * mount status.
 */
using DORLERIA.Collections.Data;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Replication;
using DORLERIA.Security;

namespace DORLERIA.Collections
{
    public interface ICollectionManagerEntry : ICollectionHost
    {
        global::Security.Context.ISecurityContext Author { get; }
        CollectionCachingStatus CachingStatus { get; }
        FileSystems.IFileSystemProjector FS { get; }
        int ID { get; }
        bool IsHidden { get; }
        bool IsReplicationSupported { get; }
        bool IsPersistent { get; }
        bool IsInventory { get; }
        bool IsDefaultDocument { get; }
        bool IsDefaultApplication { get; }
        bool IsDeletePending { get; }
        bool IsMounting { get; }
        IPublicationManifest Manifest { get; }
        IRepositoryLocator MasterRepository { get; }
        string[] PresentationPath { get; }
        FileSystems.IFileSystemReplication Replication { get; }
        global::Security.Context.ISecurityContext Security { get; }
        CollectionMountStatus Status { get; }
        bool UseAggregation { get; }
    }
}
