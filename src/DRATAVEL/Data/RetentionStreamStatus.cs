namespace DRATAVEL.Data
{
    /// <summary>
    /// One stream held by a policy.
    /// </summary>
    public class RetentionStreamStatus
    {
        public byte[] StreamKey;

        public int ItemKind;

        public long FileSize;
    }
}
