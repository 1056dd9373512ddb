namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts databases from and to the forms the commands use.
    /// </summary>
    public interface IDatabaseConverter
    {
        IDatabaseHandle ConvertToDatabaseHandle(IExecutionContext ec, object argument, bool create = false);
    }
}
