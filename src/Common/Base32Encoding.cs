using System.Text;

namespace Common
{
    /// <summary>
    /// Base32 text of bytes in the alphabet A-Z 2-7, five bits a character, without padding:
    /// 20 bytes give 32 characters. Decoding takes lower case letters too.
    /// </summary>
    public static class Base32Encoding
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string GetString(byte[] data)
        {
            var sb = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }

        public static byte[] GetBytes(string text)
        {
            if (!TryGetBytes(text, out var result))
                throw new System.FormatException("E2262-01: text [" + text + "] is not base32.");
            return result;
        }

        public static bool TryGetBytes(string text, out byte[] result)
        {
            result = null;
            if (text == null)
                return false;
            var bytes = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, n = 0;
            foreach (var c in text)
            {
                var v = Alphabet.IndexOf(char.ToUpperInvariant(c));
                if (v < 0)
                    return false;
                buffer = (buffer << 5) | v;
                bits += 5;
                if (bits >= 8)
                {
                    bytes[n++] = (byte)(buffer >> (bits - 8));
                    bits -= 8;
                }
            }
            result = bytes;
            return true;
        }
    }
}
