using System;
using System.IO;
using System.Linq;

using Common;

using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;

namespace DRATAVEL.Network.Host
{
    /// Network service host, GET method (CUBE-GET WEB)
    ///
    /// A content key in parameter 'd' answers with that content; any other path is a file of the
    /// local web application directory.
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
