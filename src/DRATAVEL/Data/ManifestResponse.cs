namespace DRATAVEL.Data
{
    /// <summary>
    /// MANIFEST response: the resulting document.
    /// </summary>
    public class ManifestResponse
    {
        public int Disposition;

        public string ContentType;

        public byte[] Content;
    }
}
