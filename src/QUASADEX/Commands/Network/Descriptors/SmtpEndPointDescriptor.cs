namespace QUASADEX.Commands.Network.Descriptors
{
    /// <summary>
    /// A SMTP endpoint: host or address and port.
    /// </summary>
    public class SmtpEndPointDescriptor : InternetEndPointDescriptor
    {
    }
}
