using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using System;
using System.Linq;

namespace Cube.Interface
{
    /// <summary>
    /// Maps result of HEAD operation.
    /// </summary>
    public class HeadResult
    {
        /// <summary>
        /// Gets Boolean value that indicates, whether metadata, content or both is available on aggregate association.
        /// </summary>
        public bool HasDataOrBindings => HasData || (StorageBindings?.Locations.Any() ?? false);

        /// <summary>
        /// Gets or sets retention status flags of this anchor.
        /// </summary>
        public RetentionStatus Retained;

        /// <summary>
        /// Gets or sets value that indicates, whether metadata or content 
        /// is present on the anchor.
        /// </summary>
        public bool HasData;

        /// <summary>
        /// Gets or sets latest activity timestamp of the anchor, if known.
        /// </summary>
        public DateTime? LastAttachment;

        /// <summary>
        /// Gets or sets content length.
        /// </summary>
        public long Size;

        /// <summary>
        /// Gets or sets Cube Storage Extension Records that hold secondary metadata
        /// about item referred to by anchor.
        /// </summary>
        public RetentionInfo[] RetentionInfos;

        /// <summary>
        /// Gets or sets consensus affiliated storage bindings, if requested.
        /// </summary>
        public DataStorageBinding StorageBindings;

        /// <summary>
        /// Gets or sets Cube Storage Extension Record retention replication data.
        /// </summary>
        public RetentionBulkContainer ReplicationData;

        /// <summary>
        /// Indicates that primary anchor mark was modified handling the method invocation.
        /// </summary>
        public bool PAModified;

        public object Origin;
    }
}
