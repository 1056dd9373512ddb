namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts catalog results from and to the forms the commands use.
    /// </summary>
    public interface ICatalogResultConverter
    {
    }
}
