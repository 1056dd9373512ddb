using System.Collections.Generic;
using QUASADEX.ContentTypes;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts arguments to content types and content types to their MIME types and file
    /// extensions.
    /// </summary>
    public interface IContentTypeConverter
    {
        ContentTypeSet ConvertToClass(IExecutionContext ec, object argument);

        ContentTypeSet ConvertToClassList(IExecutionContext ec, IEnumerable<object> arguments);

        IEnumerable<string> ConvertToMimeList(ContentTypeSet set);

        string ConvertToMime(ContentType stype);

        string ConvertToFileExtension(ContentType stype);
    }
}
