namespace QUASADEX.Commands.Network.Descriptors
{
    /// <summary>
    /// A TCP endpoint: host or address and port.
    /// </summary>
    public class TcpEndPointDescriptor : InternetEndPointDescriptor
    {
    }
}
