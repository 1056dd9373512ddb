/*
 * Declares a change set store with members for connecting with a credential, loading, publishing
 * change sets, fetching them and querying snapshots.
 */
using System;
using System.Collections.Generic;

using DORLERIA.Changes;

namespace DORLERIA.Interfaces
{
    public interface IChangeSetStore
    {
        AnchorData AnchorData { get; }
        string Location { get; }

        object Credential { get; }
        object Protection { get; }

        IEnumerable<byte[]> PolicyKeys { get; }

        bool IsReady { get; }

        event EventHandler Notify;

        void Connect(object credential);
        void Load();

        void Publish(ChangeSet cset, ChangeSetPublishParameters parameters = null);
        /// <summary>
        /// The pointer is passed by ref, so an implementation can update it and the caller can hand
        /// it back on a later call.
        /// </summary>
        IEnumerable<ChangeSet> Fetch(ref object pointer);

        IEnumerable<Snapshot> QuerySnapshots(SnapshotQueryParameters parameters);
    }
}
