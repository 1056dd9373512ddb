using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Communication.Client.UDP
{
    /// <summary>
    /// UDP socket client on the task-based calls of UdpClient.
    /// </summary>
    public class UdpSocketClientAsync : IUdpSocketClient
    {
        private readonly UdpClient _client;

        public UdpSocketClientAsync(IPEndPoint local = null)
        {
            _client = new UdpClient(local ?? new IPEndPoint(IPAddress.Any, 0));
        }

        public IPEndPoint LocalEndPoint => (IPEndPoint)_client.Client.LocalEndPoint;

        public Task SendAsync(byte[] datagram, IPEndPoint remote) => _client.SendAsync(datagram, datagram.Length, remote);

        public Task<UdpReceiveResult> ReceiveAsync() => _client.ReceiveAsync();

        public void Dispose() => _client.Close();
    }
}
