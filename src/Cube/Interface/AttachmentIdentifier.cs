namespace Cube.Interface
{
    /// <summary>
    /// Refers to planetary attachment record.
    /// </summary>
    public class AttachmentIdentifier : AttachmentRadical
    {
        /// <summary>
        /// Construct a default instance.
        /// </summary>
        public AttachmentIdentifier() { }

        /// <summary>
        /// Construct a copy from other instance.
        /// </summary>
        /// <param name="other">Other instance to copy.</param>
        public AttachmentIdentifier(AttachmentIdentifier other)
        {
            // The references are copied, not the contents, so the byte arrays stay shared with the
            // source.
            AnchorKey = other.AnchorKey;
            ContentType = other.ContentType;
            Index = other.Index;
            ContentKey = other.ContentKey;
        }

        /// <summary>
        /// Construct an instance from partial contents.
        /// </summary>
        /// <param name="anchor">Anchor key to set.</param>
        /// <param name="radical">Radical object to provide remaining parameters.</param>
        public AttachmentIdentifier(byte[] anchor, AttachmentRadical radical)
        {
            // Only the radical's fields are taken from radical; the anchor is set separately and
            // its array is shared, not copied.
            AnchorKey = anchor;
            ContentType = radical.ContentType;
            Index = radical.Index;
            ContentKey = radical.ContentKey;
        }

        /// <summary>
        /// Gets or sets anchor key of attachment record.
        /// </summary>
        public byte[] AnchorKey;
    }
}
