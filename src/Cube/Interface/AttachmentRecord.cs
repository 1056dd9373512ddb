using System;

namespace Cube.Interface
{
    /// <summary>
    /// Refers to a planetary attachment record.
    /// </summary>
    public class AttachmentRecord : AttachmentIdentifier
    {
        /// <summary>
        /// Construct a default instance.
        /// </summary>
        public AttachmentRecord() { }

        /// <summary>
        /// Construct a copy from other instance.
        /// </summary>
        /// <param name="other">Other instance to copy.</param>
        public AttachmentRecord(AttachmentRecord other) : base(other)
        {
            // Signatures and Content are shared with the source instance, so changing an array
            // element affects both records.
            Signatures = other.Signatures;
            InsertTime = other.InsertTime;
            UpdateTime = other.UpdateTime;
            Content = other.Content;
        }

        /// <summary>
        /// Gets or sets content signature.
        /// </summary>
        public AttachmentSignature[] Signatures;

        /// <summary>
        /// Gets or sets initial insert timestamp.
        /// </summary>
        public DateTime InsertTime;

        /// <summary>
        /// Gets or sets last update timestamp.
        /// </summary>
        public DateTime UpdateTime;

        /// <summary>
        /// Gets or sets content binary blob.
        /// </summary>
        public byte[] Content;
    }
}
