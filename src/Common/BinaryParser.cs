using System;

namespace Common
{
    /// <summary>
    /// Parses the text form of a binary value: hex digits after a "0x" prefix, e.g. "0x04ab".
    /// </summary>
    public class BinaryParser
    {
        public byte[] Parse(string text)
        {
            if (text == null || !text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("E2111-07: binary value expected in the form 0x followed by hex digits.");
            var digits = text.Substring(2);
            if (!HexEncoding.IsHexFormat(digits, out _))
                throw new FormatException("E2111-08: binary value " + text.Quote() + " holds characters that are no hex digits.");
            // An odd number of digits has an implied leading zero, so 0x123 is 0x0123.
            return HexEncoding.GetBytes(digits.Length % 2 == 0 ? digits : "0" + digits);
        }
    }
}
