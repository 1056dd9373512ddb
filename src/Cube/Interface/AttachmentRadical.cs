namespace Cube.Interface
{
    /// <summary>
    /// Identifies planetary attachment radical.
    /// </summary>
    public class AttachmentRadical
    {
        /// <summary>
        /// Construct a default instance.
        /// </summary>
        public AttachmentRadical()
        {
        }

        /// <summary>
        /// Construct a copy from other instance.
        /// </summary>
        /// <param name="other">Other instance to copy.</param>
        public AttachmentRadical(AttachmentRadical other)
        {
            // This is a shallow copy: ContentKey refers to the same array as in other.
            ContentType = other.ContentType;
            ContentKey = other.ContentKey;
            Index = other.Index;
        }

        /// <summary>
        /// Gets or sets content type of attachment record.
        /// </summary>
        public string ContentType;

        /// <summary>
        /// Gets or sets index of attachment record.
        /// </summary>
        public string Index;

        /// <summary>
        /// Gets or sets content key of attachment record.
        /// </summary>
        public byte[] ContentKey;
    }
}
