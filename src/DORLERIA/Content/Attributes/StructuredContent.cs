using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DORLERIA.Content.Attributes
{
    /// <summary>
    /// Attribute content that writes itself as one XML element of the change set.
    /// </summary>
    public abstract class StructuredContent : IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(XmlWriter writer);
    }
}
