using System.IO;

using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts content from and to the forms the commands use.
    /// </summary>
    public interface IContentConverter
    {
        string ConvertToString(IExecutionContext ec, object content);

        byte[] ConvertToByteArray(IExecutionContext ec, object content);

        Stream ConvertToStream(IExecutionContext ec, object content);

        object ConvertToObject(IExecutionContext ec, object content);

        ContentSpecifier ConvertToSpecifier(IExecutionContext ec, object content);
    }
}
