namespace Serialization.MIME
{
	/// <summary>
	/// Character classes of RFC 2045 and RFC 2046 that the parsers and transforms test bytes with.
	/// </summary>
	internal static class MimeCharacterSets
	{
		public const byte CarriageReturn = 0x0D;
		public const byte LineFeed = 0x0A;
		public const byte EqualSign = (byte)'=';

		private const string HexCharacters = "0123456789ABCDEF";

		/// <summary>
		/// RFC 2045 7bit data: octets 1..127; NUL and 8-bit octets are not.
		/// </summary>
		public static bool IsSevenBitCharacter(byte c) => 0 < c && c < 128;

		public static bool IsSpace(int b) => b == ' ' || b == '\t';

		public static bool IsSpaceOrEndOfLine(int b) => IsSpace(b) || b == CarriageReturn || b == LineFeed;

		/// <summary>
		/// RFC 2046 bchars: digits, letters, space and '()+_,-./:=?.
		/// </summary>
		public static bool IsBoundaryCharacter(int b)
		{
			return ('0' <= b && b <= '9') || ('A' <= b && b <= 'Z') || ('a' <= b && b <= 'z')
				|| "'()+_,-./:=? ".IndexOf((char)b) >= 0;
		}

		/// <summary>
		/// The value 0..15 of a hex digit, else -1.
		/// </summary>
		public static int HexIndex(int b)
		{
			if ('0' <= b && b <= '9') return b - '0';
			if ('A' <= b && b <= 'F') return b - 'A' + 10;
			if ('a' <= b && b <= 'f') return b - 'a' + 10;
			return -1;
		}

		public static byte HexCharacter(int n) => (byte)HexCharacters[n & 15];
	}
}
