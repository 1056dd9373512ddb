using System.Net;
using Communication.Server.FrontendProxy;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// The frontend proxy's forwarding routes.
    /// </summary>
    public class FrontendProxyTests
    {
        [Fact]
        public void UdpRouteIsRefusedRatherThanGivenATcpListener()
        {
            var proxy = new BasicFrontendProxy();

            Assert.Throws<NotSupportedException>(() => proxy.AddForwardingRoute(new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(IPAddress.Loopback, 9), "udp", 0, null));
        }
    }
}
