namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// A command whose result enumerates X.509 certificates.
    /// </summary>
    public interface IX509CertificateEnumerationSource
    {
    }
}
