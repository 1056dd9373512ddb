namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts access control lists and entries from and to the forms the commands use.
    /// </summary>
    public interface IAccessControlConverter
    {
    }
}
