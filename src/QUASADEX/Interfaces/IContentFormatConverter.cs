/*
 * Base converter contract that reports whether one content type can be converted to another.
 */
namespace QUASADEX.Interfaces
{
    public interface IContentFormatConverter
    {
        #region Members

        bool CanConvert(ContentType input, ContentType output);

        #endregion
    }
}
