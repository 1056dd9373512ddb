namespace DRATAVEL.Data
{
    /// <summary>
    /// PUT response: the key (SHA-256) and length of the stored content.
    /// </summary>
    public class PutResponse
    {
        public byte[] ContentKey;

        public long ContentLength;
    }
}
