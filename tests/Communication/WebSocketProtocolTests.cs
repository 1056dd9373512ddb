using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Communication.Server.HTTP;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.WebSockets;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// The server-side web-socket protocol, upgraded by the project's HTTP server on 127.0.0.1,
    /// against a plain TCP client that writes and reads the frames itself.
    /// </summary>
    public class WebSocketProtocolTests : IDisposable
    {
        private readonly HttpServer _server;
        private readonly int _port;
        private readonly Upgrade _upgrade = new Upgrade();

        /// <summary>
        /// Upgrades the request and hands the started protocol to the test.
        /// </summary>
        private class Upgrade : global::Communication.Interfaces.IHttpAsyncHandler, IRawSocketService
        {
            public readonly TaskCompletionSource<WebSocketProtocol> Protocol = new TaskCompletionSource<WebSocketProtocol>();

            public event EventHandler Closed;

            public bool IsReusable => true;

            public void EndProcessRequest(IAsyncResult result) { }

            public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
            {
                var key = context.Request.Headers["Sec-WebSocket-Key"];
                context.Response.StatusCode = 101;
                context.Response.AddHeader("Connection", "Upgrade");
                context.Response.AddHeader("Upgrade", "websocket");
                context.Response.AddHeader("Sec-WebSocket-Accept", Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"))));
                ((IRawSocketContext)context).SwitchToRawMode(this, null);
                var done = Task.FromResult(0);
                cb?.Invoke(done);
                return done;
            }

            public void Start(IRawSocketContext context, object rsparam) => Protocol.TrySetResult(new WebSocketProtocol(context));

            public void Stop(IRawSocketContext context) => Closed?.Invoke(this, EventArgs.Empty);
        }

        public WebSocketProtocolTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new HttpServer { Address = IPAddress.Loopback, Port = _port, UseContext5262 = true };
            _server.AddHandlerMapping("/ws", _upgrade);
            _server.Start();
        }

        public void Dispose() => _server.Dispose();

        private async Task<(TcpClient, NetworkStream, WebSocketProtocol)> Connect()
        {
            var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, _port);
            var stream = client.GetStream();
            stream.ReadTimeout = 10000;
            var request = "GET /ws HTTP/1.1\r\nHost: 127.0.0.1:" + _port + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(request), 0, request.Length);
            var answer = "";
            while (!answer.EndsWith("\r\n\r\n"))
                answer += (char)stream.ReadByte();
            Assert.StartsWith("HTTP/1.1 101", answer);
            return (client, stream, await Within(_upgrade.Protocol.Task));
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }

        [Fact]
        public async Task CloseSendsCloseFrameWithCodeAndReason()
        {
            var (client, stream, protocol) = await Connect();
            using (client)
            {
                protocol.Close(1000, "bye");

                var frame = new byte[7];
                for (var n = 0; n < frame.Length; )
                    n += stream.Read(frame, n, frame.Length - n);
                Assert.Equal(new byte[] { 0x88, 5, 0x03, 0xE8, (byte)'b', (byte)'y', (byte)'e' }, frame);
            }
        }

        [Fact]
        public async Task FrameWaitAndReadEndWhenPeerDropsConnection()
        {
            var (client, _, protocol) = await Connect();
            var wait = protocol.WaitForFrame();
            client.Close();

            Assert.False((await Within(wait)).IsFrameAvailable);
            Assert.Equal(0, await Within(Task.Run(() => protocol.Read(new byte[16], 0, 16))));
        }

        [Fact]
        public async Task ReadOfUnfinishedFrameReturnsWhenBufferIsFull()
        {
            var (client, stream, protocol) = await Connect();
            using (client)
            {
                // A binary frame without FIN, masked with a zero key: "hello".
                var frame = new byte[] { 0x02, 0x80 | 5, 0, 0, 0, 0, (byte)'h', (byte)'e', (byte)'l', (byte)'l', (byte)'o' };
                await stream.WriteAsync(frame, 0, frame.Length);

                var buffer = new byte[3];
                Assert.Equal(3, await Within(Task.Run(() => protocol.Read(buffer, 0, buffer.Length))));
                Assert.Equal("hel", Encoding.ASCII.GetString(buffer));
            }
        }
    }
}
