using System;
using System.IO;
using System.Linq;

using Common;

using Communication.Client.WebSocket;
using Communication.Server.HTTP.Abstract;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Network.WS;

namespace DRATAVEL.Network.Host
{
    /// Network service host, GET method (CUBE-GET WEB)
    ///
    /// A web-socket upgrade hands the connection to a CUBEWebSocketService, which then answers the
    /// caller's requests and notifications; a content key in parameter 'd' answers with that
    /// content; any other path is a file of the local web application directory.
    internal class CUBE_GET
    : WebTask
    {
        private const string ContentContentType = ("application/octet-stream");

        private string[] PathSegments { get; }

        public CUBE_GET(WebCallContext cc, string[] pathsegments): base(cc)
        {
            PathSegments = pathsegments ?? new string[0];
        }

        protected override bool OnBegin()
        {
            if ("websocket".Equals(Request.Headers["Upgrade"], StringComparison.OrdinalIgnoreCase) && CC.HttpContext is IRawSocketContext raw)
            {
                string key = Request.Headers["Sec-WebSocket-Key"];
                this.Check(key != null, "E4555-16: web-socket key missing.");
                Response.StatusCode = 101;
                Response.AddHeader("Connection", "Upgrade");
                Response.AddHeader("Upgrade", "websocket");
                Response.AddHeader("Sec-WebSocket-Accept", Convert.ToBase64String((key + WebSocketConstants.StaticUUID).ToUTF8().ToSHA1()));
                // The connection switches once this response is sent.
                raw.SwitchToRawMode(new CUBEWebSocketService(this), null);
                return (true);
            }

            string d = Request.QueryString["d"];
            Stream content;

            if (d != null)
            {
                this.Check(Base32Encoding.TryGetBytes(d, out byte[] contentkey), "E4292-22: digest decoding error.");
                var request = new GetRequest() { Parameters = new GetParameters() { ContentKey = contentkey } };
                content = CUBEFunctionDriver.Get(this, request);
                Response.ContentType = ContentContentType;
            }
            else
            {
                content = OpenApplicationFile();
                Response.ContentType = System.Web.MimeMapping.GetMimeMapping(PathSegments.LastOrDefault() ?? "");
            }

            using (content)
            {
                content.CopyTo(Response.OutputStream);
            }

            return (true);
        }

        // Files outside the web application directory are not served.
        private Stream OpenApplicationFile()
        {
            var root = Dispatcher.Configuration.LocalWebApplicationDirectory;
            if (string.IsNullOrEmpty(root) || PathSegments.Any(s => s == ".." || s.Contains(Path.DirectorySeparatorChar)))
            {
                throw new FileNotFoundException("E4292-23: CUBE web file not found.");
            }

            var filename = Path.Combine(new[] { root }.Concat(PathSegments).ToArray());
            return File.OpenRead(filename);
        }
    }
}
