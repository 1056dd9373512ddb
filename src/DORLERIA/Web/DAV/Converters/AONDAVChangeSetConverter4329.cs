/*
 * Builds a DAV multistatus document from a change-set as an XmlDocument tree rather than as text.
 * Convert creates the root element and walks the change tree recursively, appending one response
 * per user-visible entry directly under the root. Each href is formed from the configured BaseURI
 * segments plus the entry's path. CreateElement creates every element in the DAV: namespace with
 * the D prefix.
 */
using DORLERIA.Extensions;
using Common;
using System;
using System.Linq;
using System.Xml;
using System.Web;
using Communication.Server.DAV;
using DORLERIA.Web.DAV.Abstract;
using DORLERIA.Changes;
using DORLERIA.Manifest;

namespace DORLERIA.Web.DAV.Converters
{
    public class AONDAVChangeSetConverter4329 : AONDAVBase
    {
        public const string NamespaceURI = "DAV:";

        /// <summary>
        /// Segments placed before every href; empty by default, so hrefs start at the root.
        /// </summary>
        public string[] BaseURI { get; private set; }

        public AONDAVChangeSetConverter4329()
        {
            BaseURI = new string[0];
        }

        /// <summary>
        /// Fluent setter; call it before Convert, because hrefs are computed during conversion.
        /// </summary>
        public AONDAVChangeSetConverter4329 WithBaseURI(params string [] segments)
        {
            BaseURI = segments;

            return this;
        }

        /// <summary>
        /// Converts a change-set to the list of commands.
        /// </summary>
        /// <param name="cset"></param>
        public DAVXmlDocument Convert(ChangeSet cset)
        {
            XmlElement root;
            var result = new DAVXmlDocument();

            root = result.Initialize("multistatus");

            Trace(false, $"M4332-06: @Convert {BaseURI.ToPath().Quote()} ...", cset.ToDebugString());

            ConvertChanges(root, cset, new string[0]);

            return result;
        }

        /// <summary>
        /// Creates a D:name element and appends it to parent, then sets its text and runs populate
        /// on it. It returns the new child so that callers can nest further elements.
        /// </summary>
        private XmlElement CreateElement(XmlElement parent, string name, string innertext = null, Action<XmlElement> populate = null)
        {
            var result = parent.OwnerDocument.CreateElement("D", name, NamespaceURI);

            parent.AppendChild(result);

            if (innertext != null)
            {
                result.InnerText = innertext;
            }

            if (populate != null)
            {
                populate(result);
            }

            return result;
        }

        /// <summary>
        /// Converts changes into commands.
        /// </summary>
        private void ConvertChanges(XmlElement root, IChangeContainer container,  string[] path, int level = 0)
        {
            // The visibility filter applies at every level including the top, and names starting
            // with $ are not skipped.
            foreach (var e in container.Elements.Where(e => e.Kind.IsUserVisible()))
            {
                var response = CreateElement(root, "response");

                // At level 0 an entry keeps the incoming path, so top-level entries share the base
                // href; deeper levels append the entry name, so path {x} with name y gives {x, y}.
                var uripath = level == 0 ? path : path.Concat(new[] {e.Name}).ToArray();

                var href = CreateElement(response, "href", $"/{BaseURI.Concat(uripath).ToPath()}");

                var propstat = CreateElement(response, "propstat");
                var prop = CreateElement(propstat, "prop");

                // Container kinds get an empty collection child, and other kinds get an empty
                // resourcetype; the cast gives the conditional expression a common type.
                CreateElement(prop, "resourcetype", null, e.Kind.IsContainer() ? c => CreateElement(c, "collection") : (Action<XmlElement>)null);
                CreateElement(prop, "creationdate", ConvertIncarnationTime(e.Incarnation));
                CreateElement(prop, "getlastmodified", ConvertLastModifiedTime(e.ChangeTime));
  
                if (e.Content is IStreamContent sc)
                {
                    if (sc.FileSize.HasValue)
                    {
                        CreateElement(prop, "getcontentlength", sc.FileSize.Value.ToString());
                    }

                    // The ETag is the Base32 form of the original digest and is omitted when no
                    // digest exists.
                    var etag = sc.OriginalDigest;

                    if (etag != null)
                    {
                        CreateElement(prop, "getetag", etag.ToBase32());
                    }
                }

                // Only top-level responses advertise lock support.
                if (level == 0)
                {
                    CreateElement(prop, "supportedlock", null, PopulateSupportedLock);
                }

                CreateElement(propstat, "status", "HTTP/1.1 200 OK");

                // Recursion appends the children to root rather than to this response, which keeps
                // the multistatus flat.
                ConvertChanges(root, e, uripath, level + 1);
            }
        }

        /// <summary>
        /// Fills supportedlock with one lockentry that declares exclusive scope and write type.
        /// </summary>
        private void PopulateSupportedLock(XmlElement element)
        {
            var le = CreateElement(element, "lockentry");
            var ls = CreateElement(le, "lockscope");

            CreateElement(ls, "exclusive");

            var lt = CreateElement(le, "locktype");

            CreateElement(lt, "write");
        }

        /// <summary>
        /// Determines the last-modified date for a resource.
        /// </summary>
        /// <param name="ta">The time the change incarnated; may be empty.</param>
        /// <returns>The last-modified date; never null.</returns>
        private string ConvertLastModifiedTime(DateTime? ta)
        {
            var ts = ta ?? DateTime.UtcNow;
            var tx = ts.ToString("r");

            return tx;
        }

        /// <summary>
        /// Determines the creation date for a resource.
        /// </summary>
        /// <param name="ta">The time the change incarnated; may be empty.</param>
        /// <returns>The creation date; never null.</returns>
        private string ConvertIncarnationTime(DateTime? ta)
        {
            var ts = ta ?? DateTime.UtcNow;

            // Years before 1974 are treated as unset; for example, a default DateTime becomes the
            // current UTC time.
            if (ts.Year < 1974) ts = DateTime.UtcNow;

            var tx = ts.ToString("yyyy-MM-ddTHH:mm:ssZ");

            return tx;
        }
    }
}
