using System.Text;

namespace Common
{
    /// <summary>
    /// Strings in NB encoded content: the number of their UTF-8 bytes, then the bytes.
    /// </summary>
    public static class NBExtensions
    {
        public static void WriteString(this INBWriter writer, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            writer.WriteNumber(bytes.Length);
            writer.WriteBuffer(bytes);
        }

        public static string ReadString(this INBReader reader) => Encoding.UTF8.GetString(reader.ReadBuffer(reader.ReadNumber()));
    }
}
