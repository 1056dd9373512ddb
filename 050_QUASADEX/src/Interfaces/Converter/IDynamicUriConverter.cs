namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts dynamic URIs from and to the forms the commands use.
    /// </summary>
    public interface IDynamicUriConverter
    {
    }
}
