/*
 * Top-level contract for the collection manager. It holds defaults for security, repository and
 * auto-login, enumerates and opens entries, mounts collections by URI and unmounts them, opens
 * files and streams by path, and coordinates path locks by token. Paths are passed as sequences of
 * strings throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Replication;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Streams;

namespace DORLERIA
{
    public interface ICollectionManager
        : ICollectionManagerBase
        , INamespaceIO
        , IDisposable
        , IServiceProvider
    {
        global::Security.Context.ISecurityContext DefaultSecurity { get; set; }
        string[] DefaultDocument { get; }
        IRepositoryLocator DefaultRepository { get; set; }
        IEnumerable<ICollectionManagerEntry> Entries { get; }
        bool IsAutoLoginEnabled { get; set; }
        IManifestCache ManifestCache { get; }
        IMessageSpooler Messages { get; }
        IAONProtectionService Protection { get; set; }
        ITrustMonitor Trust { get; set; }
        event NamespaceEventHandler CollectionChanged;

        /// <summary>
        /// Returns a waiter rather than a handle; the caller awaits GetHandle on it or cancels it.
        /// </summary>
        ILockWaiter Lock(IEnumerable<string> path, LockParameters parameters);
        /// <summary>
        /// Releases by path and token, the token being the one an ILockHandle reports.
        /// </summary>
        void Unlock(
            IEnumerable<string> path,
            string token
            );
        void SetDeleted(IEnumerable<string> path);
        bool IsLockAcquired(string token);
        ILockEntry GetLockEntry(IEnumerable<string> path);
        IEnumerable<ILockEntry> GetLockEntries();
        IEnumerable<ICollectionManagerEntry> GetCollections();
        ICollectionManagerEntry OpenCollection(IEnumerable<string> path, bool ancestor = false);
        ICollectionManagerEntry OpenCollectionURI(string colluri);
        Task<ICollectionManagerEntry> Mount(string colluri, CollectionMountParameters parameters = null);
        /// <summary>
        /// The two overloads unmount either by path or by entry, and the Task yields a bool
        /// outcome.
        /// </summary>
        Task<bool> UnMount(IEnumerable<string> path);
        Task<bool> UnMount(ICollectionManagerEntry entry);
        /// <summary>
        /// Returns the change stats for path, which defaults to null, and gives the containing
        /// entry through the out parameter.
        /// </summary>
        Change GetStats(out ICollectionManagerEntry container, IEnumerable<string> path = null);
        Stream OpenRead(IEnumerable<string> path = null);
        Task<Stream> OpenFile(IEnumerable<string> path, FileOpenParameters parameters = null);
    }
}
