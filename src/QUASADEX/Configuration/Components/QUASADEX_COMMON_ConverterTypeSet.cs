/*
 * Records the component's command result converter, content-type converters and error-info
 * converter interface in a private static read-only array, built once per type.
 */
namespace QUASADEX.Configuration.Components
{

    /// <summary>Lists the converter types of the component.</summary>
    internal class QUASADEX_COMMON_ConverterTypeSet
    {
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Converter.CommandResultConverter),
            typeof(QUASADEX.Converter.ContentTypeBasicConverter),
            typeof(QUASADEX.Converter.ContentTypeConverter),
            typeof(QUASADEX.Interfaces.Converter.IErrorInfoConverter)
        };
    }
}
