using System.IO;
using System.Xml.Serialization;

namespace Common.Xml
{
    /// <summary>
    /// XML text of an object that writes itself (<see cref="IXmlSerializable"/>): the serializer
    /// of the object's class writes its root element and lets the object write the content.
    /// </summary>
    public static class XmlSerializableExtensions
    {
        public static string ToXml(this IXmlSerializable value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
