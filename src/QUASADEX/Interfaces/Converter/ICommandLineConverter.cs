namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts command lines from and to the forms the commands use.
    /// </summary>
    public interface ICommandLineConverter
    {
    }
}
