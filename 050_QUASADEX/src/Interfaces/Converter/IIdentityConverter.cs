namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts identities from and to the forms the commands use.
    /// </summary>
    public interface IIdentityConverter
    {
        IIdentityReference ConvertToIdentityReference(object argument);
    }
}
