using System;

namespace Cube.Interface
{
    /// <summary>
    /// Maps attach method invocation parameters.
    /// </summary>
    public class AttachmentParameters : AttachmentRadical
    {
        /// <summary>
        /// Gets or sets attachment signature to commit.
        /// </summary>
        public AttachmentSignature Signature;

        /// <summary>
        /// Gets or sets access control list to set.
        /// </summary>
        public AccessControl Access;

        /// <summary>
        /// Gets or sets data replication actions to associate.
        /// </summary>
        public RetentionParameters Retention;

        /// <summary>
        /// Gets or sets expiration time of attachment.
        /// </summary>
        public DateTime ExpirationTime;

        /// <summary>
        /// Specifies expectable consistency mode for attach operation.
        /// </summary>
        public AttachmentConsistencyMode ConsistencyMode;

        /// <summary>
        /// Gets or sets weight of attachment.
        /// </summary>
        public long Weight;
    }
}
