using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Communication.Client.UDP
{
    /// <summary>
    /// UDP socket client on the Begin/End (IAsyncResult) calls of UdpClient, as the DNS resolver
    /// uses them.
    /// </summary>
    public class UdpSocketClientAR : IUdpSocketClient
    {
        private readonly UdpClient _client;

        public UdpSocketClientAR(IPEndPoint local = null)
        {
            _client = new UdpClient(local ?? new IPEndPoint(IPAddress.Any, 0));
        }

        public IPEndPoint LocalEndPoint => (IPEndPoint)_client.Client.LocalEndPoint;

        public Task SendAsync(byte[] datagram, IPEndPoint remote)
        {
            return Task.Factory.FromAsync(
                (callback, state) => _client.BeginSend(datagram, datagram.Length, remote, callback, state),
                ar => { _client.EndSend(ar); },
                null);
        }

        public Task<UdpReceiveResult> ReceiveAsync()
        {
            return Task.Factory.FromAsync(
                (callback, state) => _client.BeginReceive(callback, state),
                ar =>
                {
                    IPEndPoint remote = null;
                    var datagram = _client.EndReceive(ar, ref remote);
                    return new UdpReceiveResult(datagram, remote);
                },
                null);
        }

        public void Dispose() => _client.Close();
    }
}
