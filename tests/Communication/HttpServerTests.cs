using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Communication.Server.HTTP;
using Communication.Server.HTTP.Abstract;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// Serves requests on 127.0.0.1 through the project's own HTTP server, its connection contexts
    /// and its response layers.
    /// </summary>
    public class HttpServerTests : IDisposable
    {
        private readonly HttpServer _server;
        private readonly string _base;

        /// <summary>
        /// Answers "<method> <path> <body>" as plain text.
        /// </summary>
        private class EchoHandler : global::Communication.Interfaces.IHttpHandler
        {
            public void ProcessRequest(HttpContextBase context)
            {
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.ContentType = "text/plain";
                context.Response.Write(context.Request.HttpMethod + " " + context.Request.Path + " " + body);
            }
        }

        /// <summary>
        /// Fails as a lock wait does: a status-carrying exception around the error that caused it.
        /// </summary>
        private class LockedHandler : global::Communication.Interfaces.IHttpHandler
        {
            public void ProcessRequest(HttpContextBase context)
                => throw new global::Communication.Server.DAV.DAVException(423, "locked", new TimeoutException("timeout"));
        }

        /// <summary>
        /// Sets a session cookie for a parent domain, over TLS only, expiring at 2030-01-01 UTC given
        /// in local time.
        /// </summary>
        private class CookieHandler : global::Communication.Interfaces.IHttpHandler
        {
            public void ProcessRequest(HttpContextBase context)
            {
                var expires = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
                context.Response.SetCookie(new HttpCookie("id", "7") { Domain = "example.org", Expires = expires, Secure = true, HttpOnly = true });
                context.Response.Write("ok");
            }
        }

        /// <summary>
        /// Runs asynchronously, as the context that can switch to raw mode requires, and answers
        /// "ok"; "/raw/switch" also hands the connection to this raw service, which gives it back at
        /// once, and "/raw/chunked" answers "hello" unbuffered.
        /// </summary>
        private class RawHandler : global::Communication.Interfaces.IHttpAsyncHandler, IRawSocketService
        {
            public int Starts;

            public event EventHandler Closed;

            public bool IsReusable => true;

            public void EndProcessRequest(IAsyncResult result) { }

            public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
            {
                if (context.Request.Path == "/raw/chunked")
                {
                    context.Response.BufferOutput = false;
                    context.Response.Write("hello");
                }
                else
                {
                    if (context.Request.Path == "/raw/switch")
                        ((IRawSocketContext)context).SwitchToRawMode(this, null);
                    context.Response.Write("ok");
                }
                var done = Task.FromResult(0);
                cb?.Invoke(done);
                return done;
            }

            public void Start(IRawSocketContext context, object rsparam)
            {
                Interlocked.Increment(ref Starts);
                context.Close();
            }

            public void Stop(IRawSocketContext context) => Closed?.Invoke(this, EventArgs.Empty);
        }

        public HttpServerTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new HttpServer { Address = IPAddress.Loopback, Port = port };
            _server.AddHandlerMapping("/echo", new EchoHandler());
            _server.AddHandlerMapping("/locked", new LockedHandler());
            _server.AddHandlerMapping("/cookie", new CookieHandler());
            _server.Start();
            _base = "http://127.0.0.1:" + port;
        }

        public void Dispose() => _server.Dispose();

        private static HttpServer Serve5262(RawHandler handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new HttpServer { Address = IPAddress.Loopback, Port = port, UseContext5262 = true };
            server.AddHandlerMapping("/raw", handler);
            server.Start();
            return server;
        }

        /// <summary>
        /// Sends the raw request and reads until the answer ends as given, the peer closes or five
        /// seconds pass.
        /// </summary>
        private static string Exchange(int port, string request, string end)
        {
            var answer = new StringBuilder();
            using var tcp = new TcpClient("127.0.0.1", port);
            var io = tcp.GetStream();
            io.Write(Encoding.ASCII.GetBytes(request), 0, request.Length);
            io.ReadTimeout = 5000;
            var buffer = new byte[4096];
            int read;
            try
            {
                while (!answer.ToString().EndsWith(end) && (read = io.Read(buffer, 0, buffer.Length)) > 0)
                    answer.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            catch (IOException) { }
            return answer.ToString();
        }

        private static (int, string) Send(WebClient client, Func<WebClient, string> call)
        {
            try { return (200, call(client)); }
            catch (WebException e) when (e.Response is HttpWebResponse r) { return ((int)r.StatusCode, null); }
        }

        [Fact]
        public void ServesRequestsOnOneConnection()
        {
            using var client = new WebClient();
            Assert.Equal((200, "GET /echo/a "), Send(client, c => c.DownloadString(_base + "/echo/a")));
            Assert.Equal((200, "POST /echo/b payload"), Send(client, c => c.UploadString(_base + "/echo/b", "payload")));
        }

        [Fact]
        public void AnswersUnmappedPathWith404()
        {
            using var client = new WebClient();
            Assert.Equal((404, null), Send(client, c => c.DownloadString(_base + "/nothing")));
        }

        [Fact]
        public void ReadsChunkedRequestContent()
        {
            using var tcp = new TcpClient("127.0.0.1", _server.Port);
            var io = tcp.GetStream();
            var request = "POST /echo/c HTTP/1.1\r\nHost: x\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n3\r\nabc\r\n2\r\nde\r\n0\r\n\r\n";
            io.Write(Encoding.ASCII.GetBytes(request), 0, request.Length);
            var answer = new StreamReader(io).ReadToEnd();
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", answer);
            Assert.EndsWith("\r\n\r\nPOST /echo/c abcde", answer);
        }

        // The status an outer exception carries wins over the error it wraps.
        [Fact]
        public void AnswersWithTheStatusOfTheWrappingException()
        {
            using var client = new WebClient();
            Assert.Equal((423, null), Send(client, c => c.DownloadString(_base + "/locked")));
        }

        [Fact]
        public void WritesExpiryInUtcDomainAndSecureOfACookie()
        {
            var answer = Exchange(_server.Port, "GET /cookie HTTP/1.1\r\nHost: x\r\nConnection: close\r\n\r\n", "ok");
            Assert.Contains("\r\nSet-Cookie: id=7; Expires=Tue, 01 Jan 2030 00:00:00 GMT; Domain=example.org; Path=/; Secure; HttpOnly\r\n", answer);
        }

        // Unbuffered writes go out as chunks, as the header announces, ended by the zero-length chunk.
        [Fact]
        public void SendsUnbufferedWritesAsChunks()
        {
            var server = Serve5262(new RawHandler());
            try
            {
                var answer = Exchange(server.Port, "GET /raw/chunked HTTP/1.1\r\nHost: x\r\n\r\n", "\r\n0\r\n\r\n");
                Assert.Contains("\r\nTransfer-Encoding: chunked\r\n", answer);
                Assert.EndsWith("\r\n\r\n5\r\nhello\r\n0\r\n\r\n", answer);
            }
            finally { server.Dispose(); }
        }

        // Once the raw service gives the connection back, later requests on it stay plain HTTP.
        [Fact]
        public void StartsTheRawServiceOnlyForTheRequestThatSwitched()
        {
            var handler = new RawHandler();
            var server = Serve5262(handler);
            try
            {
                using var tcp = new TcpClient("127.0.0.1", server.Port);
                var io = tcp.GetStream();
                io.ReadTimeout = 5000;
                var buffer = new byte[4096];
                foreach (var path in new[] { "/raw/switch", "/raw/a", "/raw/b" })
                {
                    var request = "GET " + path + " HTTP/1.1\r\nHost: x\r\n\r\n";
                    io.Write(Encoding.ASCII.GetBytes(request), 0, request.Length);
                    var answer = "";
                    while (!answer.EndsWith("ok"))
                    {
                        var read = io.Read(buffer, 0, buffer.Length);
                        Assert.True(read > 0);
                        answer += Encoding.ASCII.GetString(buffer, 0, read);
                    }
                }
                Assert.Equal(1, handler.Starts);
            }
            finally { server.Dispose(); }
        }

        // A client already gone when its connection is taken up ends its context without an error
        // escaping the context's loop.
        [Fact]
        public void EndsTheContextOfAClientGoneBeforeItsStreamIsTaken()
        {
            var context = new global::Communication.Server.HTTP.X5262.HttpContext5262(_server, new global::Communication.Server.HTTP.Implementation.HttpServerClientInfo("gone"), new TcpClient());
            context.Start();
        }

        /// <summary>
        /// Is disposed while its start is being processed, so the dispose is processed in Starting.
        /// </summary>
        private class DisposedWhileStarting : HttpServer
        {
            protected override void OnBeforeStart()
            {
                base.OnBeforeStart();
                Dispose();
            }
        }

        // A dispose processed while Starting releases the start's caller and closes the listener.
        [Fact]
        public void DisposeWhileStartingEndsTheStartAndClosesTheListener()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var start = Task.Run(() => new DisposedWhileStarting { Address = IPAddress.Loopback, Port = port }.Start());
            Assert.True(((IAsyncResult)start).AsyncWaitHandle.WaitOne(5000));
            Assert.IsType<ObjectDisposedException>(start.Exception.InnerException);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
        }

        // An exception that reports status 500 itself must not keep the status loop from ending.
        [Fact]
        public void GivesStatus500OfAnExceptionThatReportsIt()
        {
            var status = Task.Run(() => HttpStatusConverter.GetExceptionHttpStatus(new global::Communication.Server.DAV.DAVException(500, "failed")));
            Assert.True(status.Wait(5000));
            Assert.Equal(500, status.Result);
        }
    }
}
