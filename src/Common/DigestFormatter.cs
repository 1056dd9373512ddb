/*
 * Shortens digests for display. Byte arrays are converted to Base32 first. Strings longer than 20
 * characters are cut to their first 20 and grouped 3-4-6-7 with dashes. To7String keeps the first
 * seven characters as 3-4.
 */
namespace Common
{
    public static class DigestFormatter
    {
        public static string To20String(this byte[] key)
        {
            return ByteArrayExtensions.ToBase32(key).To20String();
        }

        public static string To20String(this string data)
        {
            return string.IsNullOrWhiteSpace(data) ? null : (20 < data.Length) ? data?.Substring(0, 3) + "-" + data?.Substring(3, 4) + "-" + data?.Substring(7, 6) + "-" + data?.Substring(13, 7) : data;
        }

        public static string To7String(this byte[] data)
        {
            return data?.ToBase32()?.To7String();
        }

        public static string To7String(this string data)
        {
            // Throws for null or for strings shorter than seven characters.
            return data.Substring(0, 3) + "-" + data.Substring(3, 4);
        }
    }
}
