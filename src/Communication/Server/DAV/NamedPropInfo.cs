using System.Xml;

namespace Communication.Server.DAV
{
    /// <summary>
    /// A property named in a PROPFIND request, read from its element; the key joins namespace URI
    /// and local name, so equal names in two namespaces stay apart.
    /// </summary>
    public class NamedPropInfo
    {
        public string Key { get; }

        public NamedPropInfo(XmlReader reader)
        {
            Key = reader.NamespaceURI + reader.LocalName;
        }
    }
}
