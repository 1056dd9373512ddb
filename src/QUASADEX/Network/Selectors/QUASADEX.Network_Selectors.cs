/*
 * Endpoint selectors score a descriptor, where -1 means no match and a higher value means a
 * stronger match. The default selector ranks connection-string descriptors at 2 above URL
 * descriptors at 1. The URL selector accepts URL descriptors only.
 */
namespace QUASADEX.Network.Selectors
{
    public abstract class NetworkEndPointSelector : QUASADEX.Interfaces.INetworkEndPointSelector
    {
        public abstract double Match(QUASADEX.Commands.NetworkEndPointDescriptor ep);
    }

    public class DefaultNetworkEndPointSelector : NetworkEndPointSelector
    {
        public override double Match(QUASADEX.Commands.NetworkEndPointDescriptor ep)
        {
            // Checked first, so a descriptor that is of both types scores 2.
            if ((object)ep is QUASADEX.Commands.Database.ConnectionStringEndPointDescriptor)
                return 2;

            if ((object)ep is QUASADEX.Commands.Network.UrlEndPointDescriptor)
                return 1;

            return -1;
        }
    }

    public class UrlNetworkEndPointSelector : NetworkEndPointSelector
    {
        public override double Match(QUASADEX.Commands.NetworkEndPointDescriptor ep)
        {
            if ((object)ep is QUASADEX.Commands.Network.UrlEndPointDescriptor)
                return 1;

            return -1;
        }
    }
}
