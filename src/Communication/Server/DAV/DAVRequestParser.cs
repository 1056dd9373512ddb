/*
 * Turns an HTTP request into DAVRequestParameters. For PROPFIND, PROPPATCH and LOCK with a body,
 * the XML is loaded into a DAVXmlDocument, and the root element picks one of three parsers; each
 * parser queries with the D prefix from the document's namespace manager. Other methods get empty
 * parameters. The Depth, If-None-Match, Timeout and Lock-Token headers are then read for every
 * method, and Depth is applied last to any property-find parameters. Malformed Depth or Timeout
 * headers end parsing with an exception rather than falling back to a default.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml;
using Common;

using Communication.Interfaces.DAV;
using Communication.Server.DAV.Abstract;
using Communication.Server.DAV.Data;

namespace Communication.Server.DAV
{
    public class DAVRequestParser : DAVObjectBase
    {
        #region Fields

        /// <summary>
        /// Static and writable, so a change affects every parser instance.
        /// </summary>
        public static int MaximumRequestLength = 65536;    // limit maximum request size to 64k

        #endregion

        #region Construct

        public DAVRequestParser()
        {
        }

        #endregion

        #region Support

        /// <summary>
        /// Parse request from HTTPRequest to DAVRequestParameters.
        /// </summary>
        public DAVRequestParameters Parse(HttpRequestBase request)
        {
            DAVRequestParameters result;
            // The method name is compared case-insensitively; bodies of other methods are never
            // read.
            if (IsStructuredMethod(request.HttpMethod) && 0 < request.ContentLength)
            {
                // Strict comparison against the declared ContentLength before any XML is read:
                // 65535 bytes passes, 65536 bytes fails.
                Check(request.ContentLength < MaximumRequestLength, "E4327-15: request length exceeded.");

                using (var reader = XmlReader.Create(request.InputStream))
                {
                    result = Parse(reader);
                }
            }
            else
            {
                // except for some structured requests, body is ignored.
                result = new DAVRequestParameters();
            }

            // apply only after structured parser.
            result.Depth = ParseDepthHeader(request);

            // reinterpret find parameters based on the depth.
            var find = result.PropertyFind;
            // A find depth already at int.MaxValue is kept; any other value is overwritten with
            // the header depth, which is 0 when the header is absent.
            if (find != null && find.Depth < int.MaxValue)
            {
                find.Depth = result.Depth;
            }

            // If-None-Match.   
            result.IfNoneMatch = ParseETagList(request, "If-None-Match");

            // Timeout
            result.Timeout = this.ParseTimeout(request, "Timeout");

            // lock token (unlock request).
            result.LockToken = ParseLockToken(request, "Lock-Token");

            return result;
        }

        public DAVRequestParameters Parse(XmlReader reader)
        {
            // The loaded document stays reachable through result.Document alongside the parsed
            // parts.
            var result = new DAVRequestParameters();
            var document = new DAVXmlDocument();
            result.Document = document;
            document.Load(reader);

            var root = document.DocumentElement;
            // Requires the body to have a root element.
            Check(root != null);

            // Only roots in the DAV: namespace are understood; anything else yields parameters
            // with no lock, patch or find part set, plus a warning.
            if (DAVXmlDocument.DavNamespaceURI == root.NamespaceURI)
            {
                switch (root.LocalName)
                {
                    case "lockinfo":
                        result.LockInfo = ParseLockInfo(root, document.NM);
                        break;
                    case "propertyupdate":
                        result.PropertyPatch = ParsePropertyUpdate(root, document.NM);
                        break;
                    case "propfind":
                        result.PropertyFind = ParsePropertyFind(root, document.NM);
                        break;

                    default:
                        Warning(true, $"W4327-18: request element {root.LocalName.Quote()} was not supported.");
                        break;
                }
            }
            else
            {
                Warning(true, $"W4327-17: request namespace {root.NamespaceURI.Quote()} was not supported.");
            }

            return result;
        }

        private string ParseLockToken(HttpRequestBase request, string name)
        {
            string result = null;
            var value = request.Headers[name];
            if (value != null && !string.IsNullOrWhiteSpace(value))
            {
                // Strips spaces, tabs and angle brackets from both ends, e.g. '<urn:x>' becomes
                // 'urn:x'; an absent or blank header gives null.
                result = value.Trim(new char[] { ' ', '\t', '<', '>' });
            }
            return result;
        }

        private TimeSpan? ParseTimeout(HttpRequestBase request, string name)
        {
            TimeSpan? result = null;
            var value = request.Headers[name];
            if (value != null)
            {
                // Lower-cased so that 'Second-' and 'Infinite' match in any letter case.
                value = value.ToLower();
                long ticks;
                // The first "Second-n" entry of the list is used; "Infinite" entries are skipped,
                // leaving the default timeout when no "Second-n" entry is given.
                foreach (var part in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var entry = part.Trim();
                    if (entry == "infinite")
                    {
                        continue;
                    }
                    // Substring(7) drops the seven characters of 'second-'; an entry without that
                    // prefix gets no digits.
                    var digits = entry.StartsWith("second-") ? entry.Substring(7).Trim() : string.Empty;
                    if (digits.Length > 0 && digits.All(c => c >= '0' && c <= '9'))
                    {
                        // Counts above int range are capped at int.MaxValue seconds; e.g. "Second-3600"
                        // gives 3600 * 10,000,000 ticks, one hour.
                        long seconds;
                        if (!long.TryParse(digits, out seconds) || seconds > int.MaxValue)
                        {
                            seconds = int.MaxValue;
                        }
                        ticks = seconds * TimeSpan.TicksPerSecond;
                        result = new TimeSpan(ticks);
                        break;
                    }
                    // Reached by any entry that is neither 'infinite' nor 'second-' followed by
                    // digits, such as 'second-1.5' or 'minute-5', so one bad entry ahead of a
                    // valid one still fails the whole header.
                    throw new NotSupportedException("E4330-08: @ParseTimeout format " + value.Quote() + " not supported.");
                }
            }
            // Null when the header is absent, empty, or lists only Infinite entries.
            return result;
        }

        private String[] ParseETagList(HttpRequestBase request, string name)
        {
            string[] result;
            var value = request.Headers[name];
            if (value != null)
            {
                // Example: '"a", "b"' gives the two strings a and b; an absent header gives an
                // empty array, never null.
                result = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => ParseQuotedString(e)).ToArray();
            }
            else
            {
                result = new string[0];
            }
            return result;
        }

        private string ParseQuotedString(string argument)
        {
            // Removes spaces, tabs and double quotes from both ends only.
            return argument.Trim(new char[] { ' ', '"', '\t' });
        }

        /// <summary>
        /// Parse LOCK method XML request.
        /// </summary>
        private DAVLockSpec ParseLockInfo(XmlElement root, XmlNamespaceManager nm)
        {
            DAVLockSpec info = new DAVLockSpec();

            // The first child element of lockscope names the scope; it must match a DAVLockScope
            // member name, case-sensitively as Enum.TryParse does by default, or Scope keeps its
            // default.
            var xentry = root.SelectSingleNode("D:lockscope/D:*[1]", nm) as XmlElement;
            if(xentry != null)
            {
                if(Enum.TryParse<DAVLockScope>(xentry.LocalName, out var  val))
                    info.Scope = val;
                else
                    Warning(true, $"W4327-19: lockscope specification {xentry.LocalName.Quote()} was not accepted.");
            }

            // Same rule for locktype against the DAVLockType member names.
            var xlocktype = root.SelectSingleNode("D:locktype/D:*[1]", nm) as XmlElement;
            if(xlocktype != null)
            {
                if(Enum.TryParse<DAVLockType>(xlocktype.LocalName, out var val))
                    info.LockType = val;
                else
                    Warning(true, $"W4327-20: locktype specification {xlocktype.LocalName.Quote()} was not accepted.");
            }

            // Only an href inside owner is read; other owner content is not recorded.
            var xowner = root.SelectSingleNode("D:owner/D:href", nm) as XmlElement;
            if(xowner != null)
            {
                info.Owner = xowner.InnerText?.Trim();
            }

            return info;
        }

        private DAVPropPatchParameters ParsePropertyUpdate(XmlElement root, XmlNamespaceManager nm)
        {
            var result = new DAVPropPatchParameters();
            // Only each property's local name and namespace are recorded, not its value; all set
            // entries are added before all remove entries, whatever their order in the body.
            foreach (XmlElement set in root.SelectNodes("D:set/D:prop/*", nm))
            {
                result.Set.Add(new DAVPropSet(set.LocalName, set.NamespaceURI));
            }

            foreach (XmlElement remove in root.SelectNodes("D:remove/D:prop/*", nm))
            {
                result.Remove.Add(new DAVPropRemove(remove.LocalName, remove.NamespaceURI));
            }

            return result;
        }

        private DAVPropFindParameters ParsePropertyFind(XmlElement root, XmlNamespaceManager nm)
        {
            var result = new DAVPropFindParameters();

            // Children of every prop element are collected, so several prop blocks merge into one
            // list.
            foreach (XmlElement prop in root.SelectNodes("D:prop", nm))
            {
                foreach (XmlElement child in prop.ChildNodes)
                {
                    result.AddProperty(child.LocalName, child.NamespaceURI);
                }
            }

            // allprop is recorded alongside any named properties rather than replacing them.
            if (root.SelectSingleNode("D:allprop", nm) != null)
            {
                result.AllProperties = true;
            }

            return result;
        }

        private int ParseDepthHeader(HttpRequestBase request)
        {
            int result;
            var depth = request.Headers["Depth"];
            if (depth != null)
            {
                switch (depth.Trim().ToLower())
                {
                    case ("0"):
                        result = 0;
                        break;
                    case ("1"):
                        result = 1;
                        break;
                    case ("infinity"):
                        // Infinity maps to int.MaxValue, the value Parse tests for when updating
                        // the find depth.
                        result = int.MaxValue;
                        break;

                    default:
                        // Unlike a missing header, an unrecognized value is rejected with an
                        // exception.
                        throw new ArgumentException("E4329-24: depth header was not accepted.");
                }
            }

            // if the depth is not specified, the expected request behavior depends on the method.
            else result = 0;

            return result;
        }

        private bool IsStructuredMethod(string argument)
        {
            bool result;
            // Upper-cased so that 'propfind' and 'PROPFIND' both count.
            switch (argument.ToUpper())
            {
                case "PROPFIND":
                case "PROPPATCH":
                case "LOCK":
                    result = true;
                    break;

                default:
                    result = false;
                    break;
            }
            return result;
        }

        #endregion
    }
}
