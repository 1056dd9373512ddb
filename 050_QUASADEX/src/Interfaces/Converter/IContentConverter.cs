namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts content from and to the forms the commands use.
    /// </summary>
    public interface IContentConverter
    {
    }
}
