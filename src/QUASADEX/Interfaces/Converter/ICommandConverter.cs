namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts commands from and to the forms the commands use.
    /// </summary>
    public interface ICommandConverter
    {
    }
}
