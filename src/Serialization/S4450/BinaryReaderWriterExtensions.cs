using System.IO;

using Common;

namespace Serialization.S4450
{
    /// <summary>
    /// Integers in the variable length form of <see cref="IntegerEncoding"/> on binary readers and
    /// writers.
    /// </summary>
    public static class BinaryReaderWriterExtensions
    {
        public static void WriteVarInteger(this BinaryWriter writer, long value)
        {
            var buffer = new byte[10];
            writer.Write(buffer, 0, IntegerEncoding.Encode(value, buffer));
        }

        public static long ReadVarInteger(this BinaryReader reader) => IntegerEncoding.Decode(reader.ReadByte);

        public static void WriteVarInt32(this BinaryWriter writer, int value) => writer.WriteVarInteger(value);

        public static int ReadVarInt32(this BinaryReader reader) => checked((int)reader.ReadVarInteger());
    }
}
