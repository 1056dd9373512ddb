using System.Text;

namespace Common
{
    /// <summary>
    /// Hexadecimal encoding helpers.
    /// </summary>
    public class HexEncoding
    {
        /// <summary>
        /// Tests ich a symbid is a hexadecimal digit.
        /// </summary>
        /// <param name="c">Symbol, <see cref="System.Char"/>.</param>
        /// <returns>True if it is a hexadecimal digit, false otherwise.</returns>
        private static bool IsHexDigit ( char c ) { return (('0' <= c && c <= '9') || ('a' <= c && c <= 'f') || ('A' <= c && c <= 'F')); }

        /// <summary>
        /// Converts a hexadecimal symbol into a byte value.
        /// </summary>
        /// <param name="c">Symbol <see cref="System.Char"/>.</param>
        /// <returns>Byte corresponding to this symbol.</returns>
        private static byte HexDigit ( char c )
        {
            int r=0 ;
            if ('0' <= c && c <= '9') r = c - '0';
            else if ('a' <= c && c <= 'f') r = c - 'a' + 10;
            else if ('A' <= c && c <= 'F') r = c - 'A' + 10;
            // A non-hex character gives 0; callers filter with IsHexDigit first.
            return (byte)r;
        }

        /// <summary>
        /// Converts string to binary form.
        /// </summary>
        /// <param name="s">String <see cref="System.String"/>.</param>
        /// <returns>Byte array.</returns>
        public static byte[] GetBytes( string s)
        {
            var bc = 0 ;
            var bt = 0 ;
            // Non-hex characters such as spaces or dashes are skipped, so "0A-1b" decodes to
            // {0x0A, 0x1B}; an odd trailing digit is dropped.
            foreach ( var c in s ) if ( IsHexDigit (c) ) bt ++ ;
            var bytes = new byte[bt>>1];
            byte d = 0;
            foreach ( var c in s )
            {
                if ( IsHexDigit ( c ) ) {
                    // Digits are shifted into d, so after every second digit its low byte holds
                    // the pair, e.g. '1','b' gives 0x1B.
                    d = (byte)((d << 4)|HexDigit ( c )) ;
                    if (0 != (bc & 1)) bytes[bc>>1] = d;
                    bc++;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Converts a byte array to a printable format.
        /// </summary>
        /// <param name="bytes">Byte array.</param>
        /// <returns>String in the hexadecimal form.</returns>
        public static string GetString ( byte[] bytes )
        {
            var sb = new StringBuilder () ;
            // Uppercase with no separators, so the output can be fed back to GetBytes.
            for(int i=0; i<bytes.Length; i++) sb.AppendFormat("{0:X2}", bytes[i]);
            return sb. ToString () ;
        }

        /// <summary>
        /// Checks if a string is in a hexadecimal format.
        /// </summary>
        /// <param name="hexString">String to check.</param>
        /// <param name="wrongChars">Output: string with wrong characters.</param>
        /// <returns>True if string is hexadecimal, false othrwise.</returns>
        public static bool IsHexFormat ( string hexString, out string wrongChars )
        {
            bool result = true ;
            wrongChars = "";
            // Each bad character is listed quoted, e.g. "x!" gives "'x', '!'"; an empty string
            // counts as hex.
            foreach (var wc in hexString)
            {
                if (!IsHexDigit(wc))
                {
                    wrongChars += (result?"'":", '");
                    wrongChars += wc + "'";
                    result = false;
                }
            }
            return result;
        }
    }
}
