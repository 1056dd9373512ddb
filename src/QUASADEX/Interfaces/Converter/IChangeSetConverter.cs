namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts change sets from and to the forms the commands use.
    /// </summary>
    public interface IChangeSetConverter
    {
    }
}
