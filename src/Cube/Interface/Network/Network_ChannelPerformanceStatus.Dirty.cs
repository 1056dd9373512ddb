/*
 * Plain holder of a channel's availability and send and receive rates.
 */
namespace Cube.Interface.Network
{
    public class ChannelPerformanceStatus
    {
        public double Availability;
        public double RateSend;
        public double RateReceive;
    }
}
