/*
 * Converts digest bytes to Base32 text and back; Decode returns null for null or empty text.
 */
using System.Text;
using Common;

namespace DORLERIA.Serialization
{
  public static class DigestEncoding
  {
    public static string Encode(byte[] digest)
    {
      return Common.Base32Encoding.GetString(digest);
    }

    public static byte[] Decode(string s)
    {
      return string.IsNullOrEmpty(s) ? null : Common.Base32Encoding.GetBytes(s);
    }
  }
}
