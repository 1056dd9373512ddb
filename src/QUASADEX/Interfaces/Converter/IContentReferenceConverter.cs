using QUASADEX.Commands.Catalog;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts content references from and to the forms the commands use.
    /// </summary>
    public interface IContentReferenceConverter
    {
        IQualifier ConvertToQualifier(IExecutionContext ec, object argument);
    }
}
