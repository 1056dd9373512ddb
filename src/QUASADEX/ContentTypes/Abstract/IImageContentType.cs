namespace QUASADEX.ContentTypes.Abstract
{
    /// <summary>
    /// The content type of an image.
    /// </summary>
    public interface IImageContentType
    {
    }
}
