using System.Text;

namespace Common
{
    /// <summary>
    /// Strings and length buffers in NB encoded content: the number of bytes, then the bytes.
    /// </summary>
    public static class NBInterfaceExtensions
    {
        public static void WriteString(this INBWriter writer, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            writer.WriteNumber(bytes.Length);
            writer.WriteBuffer(bytes);
        }

        public static string ReadString(this INBReader reader) => Encoding.UTF8.GetString(reader.ReadBuffer(reader.ReadNumber()));

        public static void WriteLengthBuffer(this INBWriter writer, byte[] buffer)
        {
            writer.WriteNumber(buffer.Length);
            writer.WriteBuffer(buffer);
        }

        public static byte[] ReadLengthBuffer(this INBReader reader) => reader.ReadBuffer(reader.ReadNumber());
    }
}
