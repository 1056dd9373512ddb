using System;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// Reads and writes integers in the variable length form of <see cref="IntegerEncoding"/>,
    /// and buffers and UTF-8 strings as their length followed by their bytes.
    /// </summary>
    public static class StreamExtensions
    {
        public static void Write(this Stream s, byte[] data) => s.Write(data, 0, data.Length);

        /// <summary>
        /// SHA-256 of the stream read from its position to its end.
        /// </summary>
        public static byte[] ToSHA256(this Stream s)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return sha.ComputeHash(s);
        }

        public static void WriteVarInteger(this Stream s, long value)
        {
            var buffer = new byte[10];
            s.Write(buffer, 0, IntegerEncoding.Encode(value, buffer));
        }

        public static long ReadVarInteger(this Stream s)
        {
            return IntegerEncoding.Decode(() =>
            {
                var b = s.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                return (byte)b;
            });
        }

        public static int ReadVarInt32(this Stream s) => checked((int)s.ReadVarInteger());

        public static void WriteVarBuffer(this Stream s, byte[] data)
        {
            s.WriteVarInteger(data.Length);
            s.Write(data, 0, data.Length);
        }

        public static byte[] ReadVarBuffer(this Stream s) => s.ReadBuffer(checked((int)s.ReadVarInteger()));

        public static void WriteString(this Stream s, string text) => s.WriteVarBuffer(Encoding.UTF8.GetBytes(text));

        public static string ReadString(this Stream s) => Encoding.UTF8.GetString(s.ReadVarBuffer());

        /// <summary>
        /// Copies the next length bytes of the stream to the destination.
        /// </summary>
        /// <returns>False when the stream ended before.</returns>
        public static bool CopySection(this Stream s, Stream destination, long length)
        {
            var buffer = new byte[(int)Math.Min(81920, Math.Max(1, length))];
            for (int r; 0 < length; length -= r)
            {
                if ((r = s.Read(buffer, 0, (int)Math.Min(buffer.Length, length))) <= 0)
                    return false;
                destination.Write(buffer, 0, r);
            }
            return true;
        }

        /// <summary>
        /// Reads exactly count bytes; throws at the end of the stream before that.
        /// </summary>
        public static byte[] ReadBuffer(this Stream s, int count)
        {
            var result = new byte[count];
            for (int n = 0, r; n < count; n += r)
                if ((r = s.Read(result, n, count - n)) <= 0)
                    throw new EndOfStreamException();
            return result;
        }
    }
}
