using System;

namespace Common
{
    /// <summary>
    /// 64-bit integer encoding helpers.
    /// </summary>
    public class IntegerEncoding
    {
        /// <summary>
        /// Encodes 64-bit value.
        /// </summary>
        /// <param name="value">64-bit value.</param>
        /// <param name="buffer">Output data buffer, has to have at least 10 bytes available.</param>
        /// <returns>Encoded data length in bytes.</returns>
        /// <see cref="Decode"/>
        public static int Encode(long value, byte[] buffer)
        {
            int i=0;
            // A value is done once all bits still left equal its sign fill: -1 for negatives and 0
            // otherwise.
            var v = value < 0 ? (long)(-1L) : (long)(0);
            var s = value < 0 ? (int)(0x40) : (int)(0x00);
            bool test;
            do
            {
                byte b = (byte)(value & 0x7f);
                value >>= 7;
                // Stop only when bit 6 of the last byte matches the sign, so the decoder extends
                // it correctly; e.g. 64 needs two bytes, 0xC0 0x00, while -1 fits in one byte,
                // 0x7F.
                if((test = (value == v)))
                    if((b & 0x40) != s) 
                        test = false;
                b |= (byte)(test ? 0x00 : 0x80);
                buffer[i++] = b;
            }
            while (!test);
            return i;
        }

        /// <summary>
        /// Decodes 64-bit value.
        /// </summary>
        /// <param name="readnext">Data provider function.</param>
        /// <returns>Decoded 64-bit value.</returns>
        /// <see cref="Encode"/>
        public static long Decode(Func<byte> readnext)
        {
            var b = (byte)(0);
            bool test;
            int shift = 0;
            bool sign;
            UInt64 value = 0;
            do
            {
                b = readnext();
                test = (b & 0x80) == 0;
                // Only the final byte, which has bit 7 clear, decides the sign, through its bit 6.
                sign = test && 0 != (b & 0x40);
                value |= (UInt64)(b & 0x7f) << shift;
                shift += 7;
            }
            while(!test);
            if(sign && shift < 64)
            {
                // Fills every bit above the decoded ones with 1s; at a shift of 64 or more the C#
                // shift count wraps, so a 10-byte negative is left as is.
                value |= ~(((UInt64)(1ul) << shift)-1ul);
            }
            return (long)value;
        }
    }
}
