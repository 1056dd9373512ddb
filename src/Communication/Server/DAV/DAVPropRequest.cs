/*
 * Reads the Depth header and optional XML body of a PROPFIND request, then turns that body into
 * DAVPropFindArguments. Load has to succeed before Body and Depth mean anything; on a bad header
 * or an unparsable body it returns false and leaves both properties as they were. GetFindArguments
 * feeds the stored document to DAVPropFindArguments.ReadXml, or returns the allprop default when
 * there was no body.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using Communication.Interfaces.DAV;
using Common;

namespace Communication.Server.DAV
{
    #region DAVPropRequest

    /// <summary>
    /// Analysis of Server Filesystem PROPFIND request.
    /// </summary>
    public class DAVPropRequest
    {
        #region Constants

        /// <summary>
        /// Depth value stored for 'infinity'; DAVRequestParser stores int.MaxValue for the same
        /// header value instead.
        /// </summary>
        public const int InfiniteDepth = -1;

        #endregion

        #region Access

        /// <summary>
        /// Propfind Request Depth
        /// </summary>
        public int Depth { get; private set; }

        /// <summary>
        /// XmlDocument is present when the PROPFIND contained xml.
        /// </summary>
        public XmlDocument Body { get; private set; }

        #endregion

        #region Construct

        /// <summary>
        /// Construct.
        /// </summary>
        public DAVPropRequest()
            : base()
        {

        }

        private void Trace(string format, params object[] args)
        {
            Common.Log.Debug(format, args);
        }

        #endregion

        #region Support

        /// <summary>
        /// log the request content.
        /// XML with indenting.
        /// </summary>
        public string ToDebugString()
        {
            var sb = new StringBuilder();
            
            if (Body != null)
            {
                // The writer must be disposed before ToString so that its buffered output is
                // flushed into the builder.
                using (var xmlwriter = XmlWriter.Create(sb, new XmlWriterSettings() { Indent = true }))
                {
                    Body.WriteTo(xmlwriter);
                }
            }
            else
            {
                sb.Append("(no-body)");
            }
            
            return sb.ToString();
        }

        #endregion

        #region IO

        /// <summary>
        /// Load resquest body and depth value from HTTP request.
        /// </summary>
        public bool Load(HttpRequestBase request)
        {
            // default depth value
            int depth = 1;
            // Stays null when the request has no content, which GetFindArguments treats as
            // allprop.
            XmlDocument body = null;

            // see  http://www.webdav.org/specs/rfc2518.html#HEADER_Depth
            string DepthValue = request.Headers["Depth"];
            if (!string.IsNullOrEmpty(DepthValue))
            {
                // Trimmed and lower-cased so that values such as ' Infinity' are accepted.
                DepthValue = DepthValue.Trim().ToLower();
                switch (DepthValue)
                {
                    case "0":
                        depth = 0;
                        break;
                    case "1":
                        depth = 1;
                        break;
                    case "infinity":
                        depth = DAVPropRequest.InfiniteDepth;
                        break;

                    default:
                        Trace("depth header value '{0}' is invalid.", DepthValue);
                        // Any other value, e.g. '2', rejects the whole request before the body is
                        // read.
                        return false;
                }
            }

            // A zero or negative length counts as no body.
            if (0 < request.ContentLength)
            {
                try
                {
                    using (var reader = XmlReader.Create(request.InputStream))
                    {
                        body = new XmlDocument();
                        body.Load(reader);
                    }
                }
                catch (Exception exception)
                {
                    Trace("failed to parse PROPFIND content: {0}", exception.Message);
                    // Any exception, not only XML syntax errors, makes Load fail.
                    return false;
                }
            }

            // Assigned only here, after both the header and the body were accepted.
            this.Depth = depth;
            this.Body = body;

            return true;
        }

        /// <summary>
        /// Create a serializer, deserialize from the XML body, and return results.
        /// </summary>
        public DAVPropFindArguments GetFindArguments()
        {
            var results = new DAVPropFindArguments();
            if (Body != null)
            {
                // ReadSubtree yields a reader over the root element alone; ReadXml expects that
                // root to be DAV:propfind and throws otherwise.
                results.ReadXml(Body.DocumentElement.CreateNavigator().ReadSubtree());
            }
            return results;
        }

        #endregion
    }
    #endregion
}
