namespace QUASADEX.Commands.Network.Descriptors
{
    /// <summary>
    /// A UDP endpoint: host or address and port.
    /// </summary>
    public class UdpEndPointDescriptor : InternetEndPointDescriptor
    {
    }
}
