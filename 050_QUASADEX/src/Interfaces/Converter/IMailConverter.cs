namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts mail from and to the forms the commands use.
    /// </summary>
    public interface IMailConverter
    {
    }
}
