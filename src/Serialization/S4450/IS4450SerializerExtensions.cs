using System.IO;
using System.Text;

namespace Serialization.S4450
{
    /// <summary>
    /// Whole-object serialization to and from streams and byte arrays; a stream is left open.
    /// </summary>
    public static class IS4450SerializerExtensions
    {
        public static void SerializeToStream(this IS4450Serializer serializer, Stream stream, object argument)
        {
            // The writer writes through and is not disposed: that would flush the stream, which
            // ends a relay stream's body before the content that follows the object (CRRP GET).
            serializer.SerializeToWriter(new BinaryWriter(stream, Encoding.UTF8, true), argument);
        }

        public static T DeserializeFromStream<T>(this IS4450Serializer serializer, Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                return (T)serializer.DeserializeFromReader(reader);
            }
        }

        public static byte[] SerializeToArray(this IS4450Serializer serializer, object argument)
        {
            using (var stream = new MemoryStream())
            {
                serializer.SerializeToStream(stream, argument);
                return stream.ToArray();
            }
        }

        public static T DeserializeFromBuffer<T>(this IS4450Serializer serializer, byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer, false))
            {
                return serializer.DeserializeFromStream<T>(stream);
            }
        }
    }
}
