/*
 * Serializer contracts: IS4450Serializer writes an object graph to a BinaryWriter and reads it
 * back using a SerializationTagMap, while IBinarySerializerMethod writes or reads one tagged
 * element's value within a SerializationContext.
 */
using System.IO;

namespace Serialization.S4450
{
    public interface IS4450Serializer
    {
        SerializationTagMap      Map { get; }

        void                            SerializeToWriter(BinaryWriter writer, object argument);

        object                          DeserializeFromReader(BinaryReader reader);
    }
    public interface IBinarySerializerMethod
    {
        void Serialize(SerializationContext context, TagMap.Element element, object value);
        object Deserialize(SerializationContext context, TagMap.Element element);
    }
}
