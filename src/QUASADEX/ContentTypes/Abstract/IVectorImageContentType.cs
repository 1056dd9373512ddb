namespace QUASADEX.ContentTypes.Abstract
{
    /// <summary>
    /// The content type of a vector image.
    /// </summary>
    public interface IVectorImageContentType
    {
    }
}
