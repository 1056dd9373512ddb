namespace QUASADEX.ContentTypes
{
    /// <summary>
    /// A content type that a resource, such as an image or source code, has.
    /// </summary>
    public interface ResourceContentType
    {
    }
}
