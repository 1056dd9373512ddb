namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts domains from and to the forms the commands use.
    /// </summary>
    public interface IDomainConverter
    {
    }
}
