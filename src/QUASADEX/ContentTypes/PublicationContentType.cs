namespace QUASADEX.ContentTypes
{
    /// <summary>
    /// A content type that is published through a catalog.
    /// </summary>
    public interface PublicationContentType
    {
    }
}
