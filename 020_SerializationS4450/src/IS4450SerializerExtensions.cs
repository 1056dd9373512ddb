using System.IO;

namespace Serialization.S4450
{
    /// <summary>
    /// Whole-stream and whole-buffer forms of <see cref="IS4450Serializer"/>.
    /// </summary>
    public static class IS4450SerializerExtensions
    {
        public static void SerializeToStream(this IS4450Serializer serializer, Stream stream, object argument)
        {
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                serializer.SerializeToWriter(writer, argument);
        }

        /// <summary>
        /// Reads one object graph; a graph of another type than T throws InvalidCastException.
        /// </summary>
        public static T DeserializeFromStream<T>(this IS4450Serializer serializer, Stream stream)
        {
            using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
                return (T)serializer.DeserializeFromReader(reader);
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
            using (var stream = new MemoryStream(buffer))
                return serializer.DeserializeFromStream<T>(stream);
        }
    }
}
