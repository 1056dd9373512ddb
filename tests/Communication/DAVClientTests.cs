using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Communication.Client.DAV.Data;
using Communication.Interfaces;
using Communication.Interfaces.DAV;
using Communication.Server.DAV;
using Communication.Server.DAV.Data;
using Communication.Server.HTTP;
using DORLERIA.Web.DAV;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// The DAV namespace client asks the project's DAV handler, served by its HTTP server on
    /// 127.0.0.1, for its capabilities and reads a file.
    /// </summary>
    public class DAVClientTests : IDisposable
    {
        private readonly HttpServer _server;
        private readonly string _base;

        /// <summary>
        /// One file, "a.txt", holding "hello"; every other path is a missing object.
        /// </summary>
        private class OneFileBinding : IDAVFileSystemBinding2
        {
            public class Item : IDAVObject
            {
                public string[] Path { get; set; }
                public bool IsFile => Name == "a.txt";
                public bool IsCollection => false;
                public bool IsRoot => Path.Length == 0;
                public bool IsExisting => IsFile;
                public bool IsReadOnly => true;
                public DateTime CreationTime => DateTime.UtcNow;
                public DateTime ChangeTime => DateTime.UtcNow;
                public string Author => null;
                public string Name => Path.LastOrDefault();
                public string ETag => "e1";
                public string ContentType => "text/plain";
                public long? FileSize => 5;
            }

            public Action<IEnumerable<string>> OnChangeNotify { get; set; }
            public IDAVObject GetSingle(IEnumerable<string> path, bool translate = false) => new Item { Path = path.ToArray() };
            public async Task<int> ReadContent(IDAVObject info, Stream destination) { await destination.WriteAsync(Encoding.ASCII.GetBytes("hello"), 0, 5); return 5; }
            public object GetService(Type serviceType) => null;
            public void GetContent(IDAVObject o, object to, DAVContentFormat format) => throw new NotSupportedException();
            public IDAVObject CreateFile(IDAVObject info) => throw new NotSupportedException();
            public IDAVObject CreateCollection(IDAVObject info) => throw new NotSupportedException();
            public void Delete(IDAVObject info) => throw new NotSupportedException();
            public void CopyMove(IDAVObject source, string[] destination, bool move) => throw new NotSupportedException();
            public DAVLockToken Lock(IDAVObject info, DAVLockSpec spec, TimeSpan? timeout = null) => throw new NotSupportedException();
            public void Unlock(IDAVObject info, string key) => throw new NotSupportedException();
            public object QueryLock(IDAVObject info, IDAVCondition c) => null;
            public IStreamBinding GetStreamBinding(IDAVObject info, object lockhandle) => throw new NotSupportedException();
            public object ReadMetadata(IDAVObject info, string newname) => null;
            public void WriteMetadata(IEnumerable<string> destination, IEnumerable<object> metadata) => throw new NotSupportedException();
            public DAVXmlDocument PropFind(IDAVObject info, DAVPropFindParameters argument) => throw new NotSupportedException();
            public DAVXmlDocument PropPatch(IDAVObject info, DAVPropPatchParameters argument) => throw new NotSupportedException();
            public DAVXmlDocument LockDiscovery(IDAVObject info, string tokenaffected = null) => throw new NotSupportedException();
            public Task<DAVLockToken> LockAsync(IDAVObject info, DAVLockSpec spec, TimeSpan? timeout = null) => throw new NotSupportedException();
        }

        public DAVClientTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new HttpServer { Address = IPAddress.Loopback, Port = port };
            _server.AddHandlerMapping("/", new DAVHandler4330 { NamespaceBinding = new OneFileBinding() });
            _server.Start();
            _base = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void ReadsCapabilitiesAndFileFromDAVServer()
        {
            var client = new DAVNamespaceClient(_base, new CookieContainer());

            Assert.True(client.Options().IsSupported);

            using var content = client.Get("a.txt", out DAVHeadInfo head);
            Assert.Equal("hello", new StreamReader(content).ReadToEnd());
            Assert.Equal("text/plain", head.ContentType);

            Assert.Throws<WebException>(() => client.Get("missing.txt", out _));
        }

        // The connection context of the DAV server: a PUT that fails before reading its body
        // leaves the body on the connection, and the next request on it must still get its own answer.
        [Fact]
        public void AnswersTheRequestAfterAFailedPutOnTheSameConnection()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpServer { Address = IPAddress.Loopback, Port = port, UseContext5262 = true };
            server.AddHandlerMapping("/", new DAVHandler4330 { NamespaceBinding = new OneFileBinding() });
            server.Start();
            var answer = new StringBuilder();

            var body = "GET /missing.txt HTTP/1.1\r\nHost: x\r\n\r\n";
            var requests = "PUT /new.txt HTTP/1.1\r\nHost: x\r\nContent-Length: " + body.Length + "\r\n\r\n" + body
                + "GET /a.txt HTTP/1.1\r\nHost: x\r\n\r\n";
            try
            {
                using var tcp = new TcpClient("127.0.0.1", port);
                var stream = tcp.GetStream();
                stream.Write(Encoding.ASCII.GetBytes(requests), 0, requests.Length);
                stream.ReadTimeout = 5000;
                var buffer = new byte[4096];
                int read;
                while (!answer.ToString().EndsWith("hello") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    answer.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            finally { server.Dispose(); }

            var text = answer.ToString();
            Assert.StartsWith("HTTP/1.1 412", text); // the lock check refuses before the file is created
            Assert.DoesNotContain("404", text); // the body read as a request
            Assert.Contains("HTTP/1.1 200 OK", text);
        }
    }
}
