namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts databases from and to the forms the commands use.
    /// </summary>
    public interface IDatabaseConverter
    {
    }
}
