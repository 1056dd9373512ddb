namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts logs from and to the forms the commands use.
    /// </summary>
    public interface ILogConverter
    {
    }
}
