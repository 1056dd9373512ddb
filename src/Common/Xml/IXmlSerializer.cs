using System.Xml;

namespace Common.Xml
{
    /// <summary>
    /// Writes objects of its kind as XML and reads them back.
    /// </summary>
    public interface IXmlSerializer
    {
        void Write(object argument, XmlWriter writer);

        object Read(XmlReader reader);
    }
}
