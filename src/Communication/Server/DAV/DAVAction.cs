using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Common;
using Communication.Diagnostics;
using Communication.Interfaces;
using Communication.Server.DAV.Abstract;
using Communication.Server.DAV.Data;
using Communication.Server.DAV.X5260;

namespace Communication.Server.DAV
{
    /// <summary>
    /// Base of the DAV methods: one action per request, working on the context's file system with
    /// the request's parsed parameters, and answering through the context's response.
    /// </summary>
    public abstract class DAVAction : DAVObjectBase, IDAVAction
    {
        private readonly Lazy<DAVRequestParameters> _parameters;
        private readonly Lazy<IDAVObject> _info;

        /// <summary>
        /// Windows clients' own properties, kept across requests for all actions.
        /// </summary>
        public static DavWin32PropCache PropCache { get; } = new DavWin32PropCache();

        protected DAVAction(DAVContext davc)
        {
            DAVC = davc ?? throw new ArgumentNullException(nameof(davc));
            _parameters = new Lazy<DAVRequestParameters>(() => new DAVRequestParser().Parse(Request));
            _info = new Lazy<IDAVObject>(GetObjectInfo);
        }

        public override string ToString() => GetType().Name + "(" + Path.ToRootedPath() + ")";

        protected DAVContext DAVC { get; }

        protected HttpContextBase HC => DAVC.Context;

        protected HttpRequestBase Request => HC.Request;

        protected HttpResponseBase Response => HC.Response;

        protected string[] Path => DAVC.Path;

        protected IDAVFileSystemBinding FileSystem => DAVC.FileSystem;

        protected IDAVFileSystemBinding2 FS2 => FileSystem as IDAVFileSystemBinding2
            ?? throw new DAVException(501, "E4327-32: DAV file system [" + FileSystem + "] does not support this method.");

        protected DAVRequestParameters Parameters => _parameters.Value;

        /// <summary>
        /// The object at the request path.
        /// </summary>
        protected IDAVObject Info => _info.Value;

        /// <summary>
        /// What the file system answered for the request's condition on the object written.
        /// </summary>
        protected object AcquiredLock { get; private set; }

        /// <summary>
        /// When set, the file system may map the request path onto another object.
        /// </summary>
        protected virtual bool EnablePathTranslation => false;

        protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(HttpServerWarningsTraceFlag));

        protected bool ShowValidation => ClassTrace.IsTraceEnabled(typeof(HttpServerVerboseTraceFlag));

        protected bool ShowSummary => ClassTrace.IsTraceEnabled(typeof(HttpServerSummaryTraceFlag));

        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(HttpServerIOTraceFlag));

        public abstract void Execute();

        protected IDAVObject GetObjectInfo() => FileSystem.GetSingle(Path, EnablePathTranslation);

        /// <summary>
        /// The path below the base URI of a URL the client names, as in a Destination header; a
        /// URL outside the base URI is on another server (502).
        /// </summary>
        protected string[] ConvertExternalPath(string url)
        {
            var baseuri = Uri.UnescapeDataString(DAVC.BaseURI.AbsoluteUri).TrimEnd('/');
            if (!url.StartsWith(baseuri, StringComparison.OrdinalIgnoreCase))
            {
                throw new DAVException(502, "E4329-09: destination " + url.Quote() + " is outside " + baseuri.Quote() + ".");
            }

            return PathBuilder.Parse(url.Substring(baseuri.Length)).ToArray();
        }

        /// <summary>
        /// The request's If header must hold for the object: for a write the file system has to
        /// grant the locks it submits (else 412).
        /// </summary>
        protected void CheckPreconditionsAndLocks(IDAVObject info, bool write)
        {
            AcquiredLock = FileSystem.QueryLock(info, DAVC.Precondition);
            if (write && AcquiredLock == null)
            {
                throw new DAVException(412, "E4327-33: DAV precondition failed for " + info.Path.ToRootedPath().Quote() + ".");
            }
        }

        protected void GetContent(IDAVObject info, DAVContentFormat format) => FileSystem.GetContent(info, Response, format);

        /// <summary>
        /// Writes the document as the response body; a multistatus document answers 207.
        /// </summary>
        protected void SendResponse(DAVXmlDocument document)
        {
            if (document.DocumentElement?.LocalName == "multistatus")
            {
                Response.StatusCode = 207;
            }

            Response.ContentType = "text/xml; charset=\"utf-8\"";
            using (var writer = XmlWriter.Create(Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
            {
                document.Save(writer);
            }
        }

        protected void TraceIO(string verb, bool done, params object[] data) =>
            Trace(ShowIO, "M4327-34: DAV " + (done ? "<==== " : "====> ") + verb + " " + Path.ToRootedPath().Quote(), data);

        protected void TraceSummary(string verb, Exception error, params object[] data)
        {
            if (error != null)
                Warning(ShowWarnings, "W4327-35: DAV " + verb + " " + Path.ToRootedPath().Quote() + " failed [" + error.GetType().Name + "]: " + error.Message, data);
            else
                Trace(ShowSummary, "M4327-36: DAV " + verb + " " + Path.ToRootedPath().Quote() + " " + Response.StatusCode + ".", data);
        }
    }
}
