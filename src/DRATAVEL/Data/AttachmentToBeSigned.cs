namespace DRATAVEL.Data
{
    /// <summary>
    /// The attachment fields a signature covers and the attachment key is computed from.
    /// </summary>
    public class AttachmentToBeSigned
    {
        public byte[] AnchorKey;

        public byte[] ContentKey;

        public string ContentType;

        public string Index;

        public AttachmentToBeSigned()
        {
        }

        public AttachmentToBeSigned(byte[] anchorkey, byte[] contentkey, string contenttype, string index)
        {
            AnchorKey = anchorkey;
            ContentKey = contentkey;
            ContentType = contenttype;
            Index = index;
        }

        public AttachmentToBeSigned(byte[] anchorkey, AttachParameters p)
            : this(anchorkey, p.ContentKey, p.ContentType, p.Index)
        {
        }

        public AttachmentToBeSigned(byte[] anchorkey, AttachResult r)
            : this(anchorkey, r.ContentKey, r.ContentType, r.ContentIndex)
        {
        }

        /// <summary>
        /// True when every covered field is present.
        /// </summary>
        public bool IsValid()
            => AnchorKey != null && ContentKey != null && !string.IsNullOrWhiteSpace(ContentType) && !string.IsNullOrWhiteSpace(Index);
    }
}
