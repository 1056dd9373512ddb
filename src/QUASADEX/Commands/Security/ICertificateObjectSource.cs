namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// A command whose result is a certificate object.
    /// </summary>
    public interface ICertificateObjectSource
    {
    }
}
