using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Communication.Client.UDP
{
    /// <summary>
    /// A UDP socket that sends datagrams to and receives them from any endpoint.
    /// </summary>
    public interface IUdpSocketClient : IDisposable
    {
        IPEndPoint LocalEndPoint { get; }

        Task SendAsync(byte[] datagram, IPEndPoint remote);

        Task<UdpReceiveResult> ReceiveAsync();
    }
}
