/*
 * Network status result carrying a send rate and a receive rate.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network
{
    public class NetworkPerformanceStatus : NetworkStatus
    {
        public double RateSend;
        public double RateReceive;
    }
}
