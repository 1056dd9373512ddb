using System.IO;

using Serialization.S4450;

namespace DRATAVEL.Serialization
{
    /// <summary>
    /// The binary serializer of the repository API's requests and results.
    /// </summary>
    public interface ICUBEBinarySerializer : IS4450Serializer
    {
        void SerializeToStream(Stream stream, object argument);

        T DeserializeFromStream<T>(Stream stream);

        byte[] SerializeToArray(object argument);

        T DeserializeFromBuffer<T>(byte[] buffer);
    }
}
