using System.IO;

namespace Serialization.S4450
{
    /// <summary>
    /// What one serialization or deserialization of an object graph shares: the tag map and the
    /// writer or the reader.
    /// </summary>
    public class SerializationContext
    {
        public SerializationContext(SerializationTagMap map, BinaryWriter writer)
        {
            Map = map;
            Writer = writer;
        }

        public SerializationContext(SerializationTagMap map, BinaryReader reader)
        {
            Map = map;
            Reader = reader;
        }

        public SerializationTagMap Map { get; }

        public BinaryWriter Writer { get; }

        public BinaryReader Reader { get; }
    }
}
