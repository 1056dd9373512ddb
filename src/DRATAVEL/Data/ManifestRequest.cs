namespace DRATAVEL.Data
{
    /// <summary>
    /// MANIFEST request: a document of the given content type and the action to take with it.
    /// </summary>
    public class ManifestRequest
    {
        public string Action;

        public string ContentType;

        public byte[] Content;
    }
}
