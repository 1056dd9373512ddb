namespace QUASADEX.Commands.Network.Descriptors
{
    /// <summary>
    /// A POP3 endpoint: host or address and port.
    /// </summary>
    public class Pop3EndPointDescriptor : InternetEndPointDescriptor
    {
    }
}
