/*
 * Replication contract that a file system projector may also implement. It covers push, pull,
 * repository binding and synchronization, each in both blocking and Task-returning forms, plus
 * status, retransmission and unmount.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DORLERIA.Replication.Data;
using DORLERIA.Repositories;
using DORLERIA.Streams;

namespace DORLERIA.FileSystems
{
    public interface IFileSystemReplication
    {
        IRepositoryLocator DefaultRepository { get; }
        RepositoryLocatorList RepositoryBindings { get; }

        void Push(IRepositoryLocator repository);
        Task PushAsync(IRepositoryLocator repository);
        void Pull(IRepositoryLocator repository);
        Task PullAsync(IRepositoryLocator repository);
        CollectionReplicationStatus GetReplicationStatus();
        CollectionPublisherStatus BindToRepository(IRepositoryLocator repository, ReplicationBindParameters parameters = null);
        Task<CollectionPublisherStatus> BindToRepositoryAsync(
            IRepositoryLocator repository,
            ReplicationBindParameters parameters = null);
        void Synchronize(IEnumerable<string> uris = null);
        /// <summary>
        /// CollectionProjectorEntry awaits this while Synchronizing, passing its configured
        /// repositories and its CreateIf flag as allowcreate.
        /// </summary>
        Task SynchronizeAsync(IEnumerable<string> uris = null, bool allowcreate = false);
        Task Retransmit();
        /// <summary>
        /// CollectionProjectorEntry calls this on a worker task during disposal and logs and
        /// ignores any exception it throws.
        /// </summary>
        void UnMount();
    }
}
