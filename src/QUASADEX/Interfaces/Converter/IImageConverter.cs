namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts images from and to the forms the commands use.
    /// </summary>
    public interface IImageConverter
    {
    }
}
