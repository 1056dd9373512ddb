using System;
using System.Web;
using Communication.Interfaces;

namespace Communication.Server.DAV
{
    /// <summary>
    /// One DAV request: the HTTP context, the file system it works on, the object path below the
    /// handler's base URI, the If header's condition and the action selected for its method.
    /// </summary>
    public class DAVContext
    {
        public HttpContextBase Context { get; set; }

        public IDAVFileSystemBinding Binding { get; set; }

        public IDAVFileSystemBinding FileSystem { get; set; }

        public Uri BaseURI { get; set; }

        public IWebBrowserSession Session { get; set; }

        public DAVCondition Precondition { get; set; }

        public string[] Path { get; set; }

        public IDAVAction Action { get; set; }
    }
}
