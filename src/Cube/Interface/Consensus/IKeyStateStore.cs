/*
 * Declares the persistence contract a consensus node uses for per-key master state, routes,
 * storage quota, data storage bindings, retention records and bad-node records. It adds an enum
 * that reports what a key-state save did. Calls are scoped by a node Address and, for key-level
 * data, by the key bytes.
 */
using System.Collections.Generic;
using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using Cube.Interface.Routing;
using Cube.Interface.Synchronization;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// PersistedKeyStateDisposition
    ///
    /// <summary>
    /// Provides a code that returns the result of the attempted persistence
    /// operation
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public enum PersistedKeyStateDisposition
    {
        /// <summary>
        /// NotModified is the first member, so it has the value 0 and is what an unassigned field
        /// of this type holds.
        /// </summary>
        NotModified,

        Inserted,

        Removed,

        Updated
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IKeyStateStore
    ///
    /// <summary>
    /// Indicates the behavioral contract for retaining persistent
    /// information necessary for the operation of an autonomous
    /// consensus node.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IKeyStateStore {
        IPersistedNodeKeyState LoadKeyState(Address node, byte[] key);

        /// <summary>
        /// The returned disposition tells the caller whether the save inserted, updated or removed
        /// the record, or left it unchanged.
        /// </summary>
        PersistedKeyStateDisposition SaveKeyState(Address node, byte[] key, IPersistedNodeKeyState ps);

        void UpdateRoute(Address node, IRoutingEntry route);

        IEnumerable<IRoutingEntry> LoadRoutes(Address node);

        Quotas.NodeStorageQuota GetStorageQuota(Address node);

        /// <summary>
        /// Because bindings is a params array, a caller may pass one binding, several or none. The
        /// int result is returned to the caller.
        /// </summary>
        int RegisterDataStorageBinding(Address node, byte[] key, params IDataStorageBinding[] bindings);

        void DropDataStorageBinding(Address node, byte[] key, IDataStorageBinding binding);

        void ReportDataStorageInsufficient(Address node, byte[] key);

        /// <summary>
        /// When action is omitted it is 0.
        /// </summary>
        RetentionBulkContainer GetRetentionInfos(
            byte[] key,
            int action = 0);

        /// <summary>
        /// origin is typed as object, so any value can be passed as the source of the retention
        /// records.
        /// </summary>
        int SetRetentionInfos(
            byte[] key,
            RetentionBulkContainer retentions,
            object origin);

        /// <summary>
        /// Reads are bounded by a notbefore value and a record count limit. ClearBadNode takes a
        /// generation instead, together with the requesting address.
        /// </summary>
        SynchronizationReadResult ReadBadNode(
            Address node,
            Address requestor,
            long notbefore,
            int recordcountlimit);

        void ClearBadNode(
            Address node,
            Address requestor,
            long generation);
    }
}
