/*
 * Reads and writes AnchorData as XML through its own ReadXml and WriteXml.
 */
using System.IO;
using System.Xml;

using DORLERIA.Interfaces;

namespace DORLERIA.Serialization
{
    public class AnchorDataSerializer
    {
        public AnchorData Load(Stream content)
        {
            var data = new AnchorData();
            using (var reader = XmlReader.Create(content))
            {
                // Skips any declaration and whitespace so that ReadXml starts at the root element.
                reader.MoveToContent();
                data.ReadXml(reader);
            }
            return data;
        }

        public Stream Save(AnchorData data)
        {
            var buffer = new MemoryStream();
            // Disposing the writer flushes it before the buffer is rewound.
            using (var writer = XmlWriter.Create(buffer, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                data.WriteXml(writer);
            }
            buffer.Position = 0;

            // Returned positioned at the start; the caller owns and disposes the stream.
            return buffer;
        }
    }
}
