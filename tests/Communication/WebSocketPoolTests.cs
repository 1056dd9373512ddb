using System.Net;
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
    /// protocol, upgraded by its HTTP server on 127.0.0.1, and leaves the pool's list when closed.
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
                context.Response.AddHeader("Sec-WebSocket-Accept", Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"))));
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
            _server.AddHandlerMapping("/", new UpperCaseEcho());
            _server.Start();
            _location = "ws://127.0.0.1:" + port + "/";
        }

        public void Dispose() => _server.Dispose();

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
    }
}
