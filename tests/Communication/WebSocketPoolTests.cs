using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Communication.Client.WebSocket;
using Communication.Server.HTTP;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.WebSockets;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// A socket from the shared web-socket pool talks to the project's server-side web-socket
    /// protocol, upgraded by its HTTP server on 127.0.0.1 on a path, and leaves the pool's list when
    /// closed; a server that checks the request line and the headers RFC 6455 requires accepts it.
    /// </summary>
    public class WebSocketPoolTests : IDisposable
    {
        private readonly HttpServer _server;
        private readonly string _location;

        /// <summary>
        /// Upgrades the request as the host's GET handler does (the context that can switch to raw mode
        /// runs asynchronous handlers only) and echoes one frame in upper case.
        /// </summary>
        private class UpperCaseEcho : global::Communication.Interfaces.IHttpAsyncHandler, IRawSocketService
        {
            public event EventHandler Closed;

            public bool IsReusable => true;

            public void EndProcessRequest(IAsyncResult result) { }

            public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
            {
                var key = context.Request.Headers["Sec-WebSocket-Key"];
                context.Response.StatusCode = 101;
                context.Response.AddHeader("Connection", "Upgrade");
                context.Response.AddHeader("Upgrade", "websocket");
                context.Response.AddHeader("Sec-WebSocket-Accept", Accept(key));
                ((IRawSocketContext)context).SwitchToRawMode(this, null);
                var done = Task.FromResult(0);
                cb?.Invoke(done);
                return done;
            }

            public void Start(IRawSocketContext context, object rsparam)
            {
                var protocol = new WebSocketProtocol(context);
                protocol.WaitForFrame().ContinueWith(t =>
                {
                    var buffer = new byte[t.Result.PayloadLength];
                    protocol.Read(buffer, 0, buffer.Length);
                    var answer = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(buffer).ToUpperInvariant());
                    protocol.Write(answer, 0, answer.Length);
                    protocol.Flush();
                });
            }

            public void Stop(IRawSocketContext context) => Closed?.Invoke(this, EventArgs.Empty);
        }

        public WebSocketPoolTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new HttpServer { Address = IPAddress.Loopback, Port = port, UseContext5262 = true };
            _server.AddHandlerMapping("/chat", new UpperCaseEcho());
            _server.Start();
            _location = "ws://127.0.0.1:" + port + "/chat/room?id=7";
        }

        public void Dispose() => _server.Dispose();

        /// <summary>The Sec-WebSocket-Accept value RFC 6455 derives from the client's key.</summary>
        private static string Accept(string key) => Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));

        /// <summary>Reads the client's upgrade request up to its blank line; returns its lines.</summary>
        private static string[] ReadUpgradeRequest(Stream stream)
        {
            var request = "";
            var buffer = new byte[4096];
            while (!request.EndsWith("\r\n\r\n"))
                request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
            return request.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The 101 answer to an upgrade request, accepting its key.</summary>
        private static byte[] UpgradeAnswer(string[] request) => Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: "
            + Accept(request.Select(l => l.Split(new[] { ": " }, 2, StringSplitOptions.None)).First(h => h[0] == "Sec-WebSocket-Key")[1]) + "\r\n\r\n");

        private class TrustingClientWebSocket : ClientWebSocket
        {
            public TrustingClientWebSocket(WebSocketConnectParameters parameters) : base(parameters) { }

            protected override RemoteCertificateValidationCallback CertificateValidator => (sender, certificate, chain, errors) => true;
        }

        [Fact]
        public async Task PooledSocketExchangesFramesWithServer()
        {
            var socket = await WebSocketPool.Instance.AllocateWebSocketClient(_location, null, null);

            Assert.Contains(WebSocketPool.Instance.GetSocketList(), s => s.Location == _location && s.Disposition == "Open");

            var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
            await socket.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes("ping")), WebSocketMessageType.Binary, true, cancel);
            var buffer = new byte[64];
            var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel);
            Assert.Equal("PING", Encoding.ASCII.GetString(buffer, 0, result.Count));

            socket.Dispose();
            Assert.DoesNotContain(WebSocketPool.Instance.GetSocketList(), s => s.Location == _location);
        }

        [Fact]
        public async Task UpgradeRequestCarriesPathQueryHostAndVersion()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var lines = ReadUpgradeRequest(stream);
                var answer = lines[0] == "GET /chat/room?id=7 HTTP/1.1" && lines.Contains("Host: 127.0.0.1:" + port) && lines.Contains("Sec-WebSocket-Version: 13")
                    ? UpgradeAnswer(lines)
                    : Encoding.ASCII.GetBytes("HTTP/1.1 426 Upgrade Required\r\nSec-WebSocket-Version: 13\r\n\r\n");
                await stream.WriteAsync(answer, 0, answer.Length);
                return lines[0];
            });
            try
            {
                using var socket = new ClientWebSocket(new WebSocketConnectParameters { Location = "ws://127.0.0.1:" + port + "/chat/room?id=7" });
                await socket.ConnectAsync();
                Assert.Equal("GET /chat/room?id=7 HTTP/1.1", await server);
                Assert.Equal(WebSocketState.Open, socket.State);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A frame sent while the upgrade answer is awaited goes out once the socket opens.
        /// </summary>
        [Fact]
        public async Task FrameSentWhileConnectingGoesOutOnOpen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                using var socket = new ClientWebSocket(new WebSocketConnectParameters { Location = "ws://127.0.0.1:" + port + "/chat" });
                var connect = socket.ConnectAsync();
                using var client = await listener.AcceptTcpClientAsync();
                client.ReceiveTimeout = 5000;
                var stream = client.GetStream();
                var request = ReadUpgradeRequest(stream);
                Assert.Equal(WebSocketState.Connecting, socket.State);
                var send = socket.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes("early")), WebSocketMessageType.Binary, true, CancellationToken.None);

                var answer = UpgradeAnswer(request);
                stream.Write(answer, 0, answer.Length);
                await connect;

                // Binary final frame, masked, five octets: 2 header, 4 mask, 5 payload.
                var frame = new byte[11];
                for (int n = 0, r; n < frame.Length; n += r)
                    if ((r = stream.Read(frame, n, frame.Length - n)) == 0) throw new EndOfStreamException();
                Assert.Equal("early", new string(Enumerable.Range(0, 5).Select(i => (char)(frame[6 + i] ^ frame[2 + i % 4])).ToArray()));
                await send;
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A frame still queued when the socket is closed fails instead of waiting forever.
        /// </summary>
        [Fact]
        public async Task FrameQueuedWhenClosedFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                var socket = new ClientWebSocket(new WebSocketConnectParameters { Location = "ws://127.0.0.1:" + port + "/chat" });
                var connect = socket.ConnectAsync();
                using var client = await listener.AcceptTcpClientAsync();
                var send = socket.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes("late")), WebSocketMessageType.Binary, true, CancellationToken.None);

                socket.Dispose();

                Assert.Same(send, await Task.WhenAny(send, Task.Delay(5000)));
                await Assert.ThrowsAsync<WebSocketException>(() => send);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A close frame from the server ends the receive with a Close result and closes the socket.
        /// </summary>
        [Fact]
        public async Task CloseFrameFromServerGivesCloseResult()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = Task.Run(async () =>
            {
                var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var answer = UpgradeAnswer(ReadUpgradeRequest(stream));
                await stream.WriteAsync(answer, 0, answer.Length);
                return client;
            });
            try
            {
                using var socket = new ClientWebSocket(new WebSocketConnectParameters { Location = "ws://127.0.0.1:" + port + "/chat" });
                await socket.ConnectAsync();
                using var client = await server;
                // Close, final, unmasked, status 1000.
                client.GetStream().Write(new byte[] { 0x88, 2, 0x03, 0xE8 }, 0, 4);

                var result = await socket.ReceiveAsync(new ArraySegment<byte>(new byte[64]), CancellationToken.None);
                Assert.Equal(WebSocketMessageType.Close, result.MessageType);
                Assert.Equal(WebSocketState.Closed, socket.State);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Frames sent over TLS while a large one is still being written wait for it and follow it.
        /// </summary>
        [Fact]
        public async Task FramesSentWhileAnotherIsWrittenFollowItWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = Task.Run(async () =>
            {
                var stream = new SslStream((await listener.AcceptTcpClientAsync()).GetStream());
                await stream.AuthenticateAsServerAsync(DigidAuthorityHost.Certificate("CN=127.0.0.1", null, null, false).Item1);
                var answer = UpgradeAnswer(ReadUpgradeRequest(stream));
                await stream.WriteAsync(answer, 0, answer.Length);
                return stream;
            });
            try
            {
                using var socket = new TrustingClientWebSocket(new WebSocketConnectParameters { Location = "wss://127.0.0.1:" + port + "/chat" });
                await socket.ConnectAsync();
                using var stream = await server;
                var cancel = CancellationToken.None;
                // The peer reads nothing yet, so the large frame is still being written when the others are sent.
                var large = socket.SendAsync(new ArraySegment<byte>(Enumerable.Repeat((byte)'a', 4 << 20).ToArray()), WebSocketMessageType.Binary, true, cancel);
                await Task.Delay(200);
                var small = new[] { "b", "c", "d" }.Select(t => socket.SendAsync(new ArraySegment<byte>(Encoding.ASCII.GetBytes(t)), WebSocketMessageType.Binary, true, cancel)).ToArray();
                await Task.Delay(200);

                byte[] Read(int count)
                {
                    var data = new byte[count];
                    for (int n = 0, r; n < count; n += r)
                        if ((r = stream.Read(data, n, count - n)) == 0) throw new EndOfStreamException();
                    return data;
                }
                string ReadFrame()
                {
                    var head = Read(2);
                    for (; head[0] == 0x8A; head = Read(2)) Read(4); // the client's empty keep-alive pongs
                    long length = head[1] & 127;
                    if (length == 126) length = Read(2).Aggregate(0L, (l, b) => l << 8 | b);
                    else if (length == 127) length = Read(8).Aggregate(0L, (l, b) => l << 8 | b);
                    var mask = Read(4);
                    var payload = Read((int)length);
                    for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];
                    return payload.Length + ":" + new string(payload.Distinct().Select(b => (char)b).ToArray());
                }
                Assert.Equal((4 << 20) + ":a", ReadFrame());
                await Task.WhenAll(small.Append(large));

                Assert.Equal(new[] { "1:b", "1:c", "1:d" }, new[] { ReadFrame(), ReadFrame(), ReadFrame() });
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
