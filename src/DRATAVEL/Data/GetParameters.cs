namespace DRATAVEL.Data
{
    /// <summary>
    /// Parameters of a GET: the key of the content to read.
    /// </summary>
    public class GetParameters
    {
        public byte[] ContentKey;
    }
}
