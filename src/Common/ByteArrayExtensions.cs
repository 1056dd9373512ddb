using System;
using System.Security.Cryptography;

namespace Common
{
    /// <summary>
    /// Byte array helpers: text forms, digests, parts and XOR.
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static string ToBase32(this byte[] data) => Base32Encoding.GetString(data);

        /// <summary>
        /// Upper case hex digits of the bytes.
        /// </summary>
        public static string ToHex(this byte[] data) => HexEncoding.GetString(data);

        /// <summary>
        /// Lower case hex digits of the bytes.
        /// </summary>
        public static string ToHexLower(this byte[] data) => data.ToHex().ToLowerInvariant();

        /// <summary>
        /// Hex digits of at most count bytes from offset on.
        /// </summary>
        public static string ToHex(this byte[] data, int offset, int count)
        {
            return HexEncoding.GetString(data.Extract(offset, Math.Min(count, data.Length - offset)));
        }

        /// <summary>
        /// Compares as <see cref="ByteArrayComparer.CompareS"/>.
        /// </summary>
        public static int CompareS(this byte[] data, byte[] other) => ByteArrayComparer.CompareS(data, other);

        public static byte[] ToSHA256(this byte[] data)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(data);
        }

        public static byte[] ToSHA1(this byte[] data)
        {
            using (var sha = SHA1.Create())
                return sha.ComputeHash(data);
        }

        /// <summary>
        /// A copy of count bytes from offset on.
        /// </summary>
        public static byte[] Extract(this byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// A copy of all the bytes; null stays null.
        /// </summary>
        public static byte[] CloneBuffer(this byte[] data) => (byte[])data?.Clone();

        /// <summary>
        /// The bytes of the data followed by those of the tail, in a new array.
        /// </summary>
        public static byte[] Concat(this byte[] data, byte[] tail)
        {
            var result = new byte[data.Length + tail.Length];
            Array.Copy(data, result, data.Length);
            Array.Copy(tail, 0, result, data.Length, tail.Length);
            return result;
        }

        /// <summary>
        /// The bytes of the data followed by those of each tail in turn, in a new array.
        /// </summary>
        public static byte[] Concat(this byte[] data, params byte[][] tails)
        {
            foreach (var tail in tails)
                data = data.Concat(tail);
            return data;
        }

        /// <summary>
        /// XORs the mask into the data in place, over the length of the shorter of the two.
        /// </summary>
        public static void Xor(this byte[] data, byte[] mask)
        {
            for (var i = 0; i < Math.Min(data.Length, mask.Length); i++)
                data[i] ^= mask[i];
        }
    }
}
