namespace DRATAVEL.Data
{
    /// <summary>
    /// Parameters of a HEAD: the key of the content to look for.
    /// </summary>
    public class HeadParameters
    {
        public byte[] ContentKey;
    }
}
