using System;
using System.Collections.Generic;

namespace DORLERIA.Replication.Data
{
    /// <summary>As the receiver of collection publications, this structure
    /// describes the current replication state for a given collection:</summary>
    public class CollectionReplicationStatus
    {
        /// <summary>the globally unique URI for this  collection </summary>
        public string CollectionURI;

        /// <summary>collection of publication streams identified by separate RepositoryURIs contributing to the current state of the collection:</summary>
        public List<CollectionPublisherStatus> Publications;
    }
    /// <summary>describes the replication state of a given collection-publication stream created by a unique publisher (identified by its container key), as received by this receiver. If the publisher suspended the publication, then the state of the receiver is to disable this publication, i.e. revert to the same status page it would be should it have never encountered this publisher.</summary>
    public class CollectionPublisherStatus
    {
        /// <summary>the globally unique URI for this  collection of immutable objects (see COLLECTION-URI)</summary>
        public string CollectionURI;

        /// <summary>the globally unique URI for the repository that publishes this collection publication (see REPOSITORY-URI).</summary>
        public string RepositoryURI;

        /// <summary>the unique publication-key of this publication (see unique publication key). Implementation note: this is the same as the unique object-key of the first change-set object.</summary>
        public byte[] InstanceKey;

        /// <summary>the Repository Timestamp of the last successful replication of content from this collection.</summary>
        public DateTime LastReplicatedRTS;

        /// <summary>the Repository Timestamp of the last change (objects from this collection was added to the repository if push).</summary>
        public DateTime LastChangeRTS;

        /// <summary>the Repository Timestamp of the of the last publication notification for this collection (either manifest or change-set) received by this repository.</summary>
        public DateTime LastReceivedAT;

        /// <summary>true if publication is enabled</summary>
        public bool IsEnabled;

        /// <summary>last replication error for this collection</summary>
        public string ErrorMessage;

        /// <summary>the current receiver state.</summary>
        public ReplicatorState State;
    }
}
