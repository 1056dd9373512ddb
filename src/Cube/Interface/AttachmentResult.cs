using Cube.Interface.Bulk;
using System;

namespace Cube.Interface
{
    /// <summary>
    /// Reports result of attach or mark operation.
    /// </summary>
    public class AttachmentResult : AttachmentIdentifier
    {
        /// <summary>
        /// Construct a default instance.
        /// </summary>
        private AttachmentResult() { }

        /// <summary>
        /// Construct a copy from other instance.
        /// </summary>
        /// <param name="id">Attachment identifier to set.</param>
        public AttachmentResult(AttachmentIdentifier id)
        {
            // Only identifier fields are copied; disposition, timestamps and the remaining fields
            // keep their defaults.
            AnchorKey = id.AnchorKey;
            ContentKey = id.ContentKey;
            ContentType = id.ContentType;
            Index = id.Index;
        }

        /// <summary>
        /// Construct an initial instance.
        /// </summary>
        /// <param name="anchor">Anchor key of attachment.</param>
        /// <param name="disposition">Disposition of operation.</param>
        /// <param name="p">Parameters of this result.</param>
        /// <param name="inserttime">Insert time of work blob.</param>
        /// <param name="updatetime">Update time of work blob.</param>
        public AttachmentResult(byte[] anchor, AttachmentDisposition disposition, AttachmentParameters p, DateTime inserttime, DateTime updatetime)
        {
            // The ContentKey array is taken from the parameters by reference. Fields such as
            // DeleteTime, ACL and AttachmentKey are left at their defaults here.
            AnchorKey = anchor;
            InsertTime = inserttime;
            UpdateTime = updatetime;
            Disposition = disposition;

            ContentType = p.ContentType;
            ContentKey = p.ContentKey;
            Index = p.Index;
        }

        /// <summary>
        /// Gets or sets disposition of operation.
        /// </summary>
        public AttachmentDisposition Disposition;

        /// <summary>
        /// Gets or sets insert timestamp of resource fork.
        /// </summary>
        public DateTime InsertTime;

        /// <summary>
        /// Gets or sets update timestamp of resource fork.
        /// </summary>
        public DateTime UpdateTime;

        /// <summary>
        /// Gets or sets delete timestamp of resource fork.
        /// </summary>
        public DateTime DeleteTime;

        /// <summary>
        /// Gets or sets access control list to set.
        /// </summary>
        public string ACL;

        /// <summary>
        /// Gets or sets origin token of resource fork data.
        /// </summary>
        public object Origin;

        /// <summary>
        /// Gets or sets attachment key of resource fork.
        /// </summary>
        public byte[] AttachmentKey;

        /// <summary>
        /// Gets or sets value bit-image.
        /// </summary>
        public int ATID;

        // Consumed retention policies.
        public RetentionBulkContainer Retention;
    }
}
