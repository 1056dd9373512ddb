namespace DRATAVEL.Data
{
    /// <summary>
    /// An anchor a content is attached to.
    /// </summary>
    public class ContentBinding
    {
        public byte[] AnchorKey;

        public byte[] AttachmentKey;
    }
}
