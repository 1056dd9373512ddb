/*
 * Converts an elliptic curve point between raw bytes and the text form ecc:c256:0x<X>:0x<Y>.
 * Encoding splits the bytes into two equal coordinate halves and hex-encodes each. Decoding splits
 * on colons, reads only the third and fourth parts and left-pads each coordinate to 32 bytes. It
 * then prefixes a single 4 byte, so every decoded point is 65 bytes long.
 */
namespace Communication.Server.DIGID.Conversion
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;

    public static class CurvePointConverter
    {
        public const int FieldElementBytes = 32;

        public static String EncodePointToURI(byte[] argument)
        {
            // With odd length the first byte is skipped: 65 bytes give halflength 32 and skip 1,
            // so X is bytes 1 to 32 and Y is bytes 33 to 64; 64 bytes give two halves with no
            // skip.
            var halflength = argument.Length / 2;
            var skip = argument.Length % 2;
            var result = new string[] { "ecc", "c256", "0x" + argument.Extract(skip, halflength).ToHex(), "0x" + argument.Extract(skip + halflength, halflength).ToHex() };
            return result.ToSeparatorList<String>(":");
        }

        public static byte[] DecodePointFromURI(ref String argument)
        {
            return DecodePointFromParts(argument.Split(':'));
        }

        public static byte[] DecodePointFromParts(IEnumerable<string> parts)
        {
            // Fewer than four colon-separated parts throws; extra parts beyond four are ignored.
            if (parts.Count() < 4)
                throw new ArgumentException("E2625-22: curve point expected four parts.");
            var result = new byte[] { 4 }.Concat(DecodeFieldElement(parts.Skip(2).First())).Concat(DecodeFieldElement(parts.Skip(3).First()));
            return result;
        }

        public static byte[] DecodeFieldElement(String argument)
        {
            var parser = new BinaryParser();
            var bytes = parser.Parse(argument);
            // Short values are zero-padded on the left: a 31-byte coordinate gains one leading
            // zero byte, while anything over 32 bytes throws.
            if (bytes.Length < FieldElementBytes)
            {
                bytes = new byte[FieldElementBytes - bytes.Length].Concat(bytes);
            }
            else if (bytes.Length > FieldElementBytes)
                throw new ArgumentException("E2111-06: bad numeric argument, expected at most " + FieldElementBytes + " bytes.");
            return bytes;
        }
    }
}
