/*
 * Reads a PROPFIND request body from an XmlReader and reports what it asks for: whether all
 * properties were requested, whether lock state was requested, and the distinct named properties
 * listed. ReadXml walks the children of the DAV:propfind root in a two-state loop, first at the
 * propfind level and then inside a prop element, skipping each handled element whole. A fresh
 * instance reports an allprop request until ReadXml runs.
 */
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Common;

namespace Communication.Server.DAV
{
    #region DAVPropFindArguments

    /// <summary>
    /// PROPFIND deserializer and query.
    /// http://tools.ietf.org/html/rfc2518#section-12.14
    /// </summary>
    public class DAVPropFindArguments
    {
        #region Access

        /// <summary>
        /// List properties that were specificlly requested.
        /// </summary>
        public IEnumerable<NamedPropInfo> RequestedProps
        {
            // Holds one entry per distinct Key; a repeated property keeps its first occurrence.
            get { return _requestedprops.Values; }
        }

        /// <summary>
        /// True if this is an “allprop” propfind.
        /// False if this is not an “allprop” propfind.
        /// </summary>
        public bool AllRequested { get; private set; }

        /// <summary>
        /// Client requests the current lock state of a resource.
        /// </summary>
        public bool LockDiscovery { get; private set; }

        #endregion

        #region Fields

        /// <summary>
        /// Keyed by NamedPropInfo.Key and filled only by ReadXml.
        /// </summary>
        Dictionary<string, NamedPropInfo> _requestedprops;

        #endregion

        #region Construct

        /// <summary>
        /// Construct.
        /// </summary>
        public DAVPropFindArguments()
        {
            this._requestedprops = new Dictionary<string, NamedPropInfo>();
            // Defaults to allprop so that an instance built without reading a body, as for a
            // PROPFIND with no content, asks for all properties.
            AllRequested = true;
        }

        #endregion

        #region IO

        /// <summary>
        /// Serialize from reader.
        /// http://www.webdav.org/specs/rfc2518.html#METHOD_PROPFIND
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Reset so that only an explicit allprop element in the body turns it back on.
            AllRequested = false;
            
            reader.MoveToContent();
            // Depth of the propfind element; the loop ends once the reader climbs back to this
            // depth at the closing tag.
            var startdepth = reader.Depth;
            // Throws if the root is not propfind in the DAV: namespace.
            reader.ReadStartElement("propfind", "DAV:");
            reader.MoveToContent();
            // 0 while reading children of propfind, 1 once a prop element has been entered.
            var state = 0;
            while (reader.Depth > startdepth)
            {
                if (state == 0)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == "prop")
                        {
                            reader.ReadStartElement();
                            state = 1;
                        }
                        else if (reader.LocalName == "allprop")
                        {
                            AllRequested = true;
                            reader.Skip();
                        }
                        else
                        {
                            Common.Log.Trace("ignore '{0}' in propfind.", reader.LocalName);
                            reader.Skip();
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
                else if (state == 1)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // DAV:lockdiscovery is reported through the LockDiscovery flag rather than
                        // listed among the requested properties.
                        if (reader.NamespaceURI == "DAV:" && reader.LocalName == "lockdiscovery")
                        {
                            LockDiscovery = true;
                        }
                        else
                        {
                            var prop = new NamedPropInfo(reader);
                            if (!_requestedprops.ContainsKey(prop.Key))
                            {
                                _requestedprops[prop.Key] = prop;
                            }
                        }
                        // Skipping the whole element keeps any nested content from being read as
                        // further requested properties.
                        reader.Skip();
                    }
                    else
                    {
                        reader.Read();
                    }
                }

                // Moves over whitespace and comments so that Depth and NodeType describe the next
                // element or end tag.
                reader.MoveToContent();
            }         
        }

        #endregion
    }

    #endregion
}
