using Serialization.MIME;
using Serialization.MIME.Abstract;

namespace Serialization.MIME.Transforms
{
	/// <summary>
	/// Encoding Quoted-Printable
	/// The maximum line length of a quoted-printable body part must not be more than  76 characters excluding the <CRLF> indicating end of line.
	/// http://tools.ietf.org/html/rfc2045#section-6.7
	/// </summary>
	internal class QuotedPrintableEncodeTransform : IMimeTransferEncodingTransform
	{
		#region Constants

		/// <summary>
		/// The limit is 64, below the 76 allowed, so a line and its trailing soft break stay well
		/// inside the limit.
		/// </summary>
		public const int MaximumLineLength = 64;

		#endregion

		#region Transform

		/// <summary>
		/// Column and whitespace flag carry over between calls, so line breaking continues across
		/// buffers.
		/// </summary>
		private int _column;
		private bool _whitespace;

		public void Transform(
			byte[] ib, int io, ref int icount,
			byte[] obuffer, int ooffset, ref int ocount,
			bool final)
		{
			int bx, b;
			int oc = ooffset;
			int te = ooffset + ocount;

			for (bx = 0; bx < icount && oc < te; bx++) {
				b = ib[io + bx];
				int d;
				bool p = ShouldEncode(b);
				d = p ? 3 : 1;

				// A byte that would pass the limit first gets a soft break "=" CRLF, and then the
				// same byte is handled again on a fresh line.
				if (_column + d > MaximumLineLength) {
					// Break the line:
					if (oc + 3 > te) {
						break;
					}
					obuffer[oc++] = MimeCharacterSets.EqualSign;
					obuffer[oc++] = MimeCharacterSets.CarriageReturn;
					obuffer[oc++] = MimeCharacterSets.LineFeed;
					_column = 0;
					_whitespace = false;

					// Continue with the same index and character in the next round.
					bx--;
					continue;
				}

				if (p) {
					// An escape is never split across calls: with fewer than three free bytes
					// nothing is written.
					if (oc + 3 > te) {
						break;
					}
					obuffer[oc++] = MimeCharacterSets.EqualSign;
					// Byte 0xE9 becomes "=E9": the high nibble 14 and the low nibble 9 are turned
					// into hex characters.
					obuffer[oc++] = MimeCharacterSets.HexCharacter(b >> 4);
					obuffer[oc++] = MimeCharacterSets.HexCharacter(b & 15);
					_column += 3; // When soft break can be used. E2590-21
					_whitespace = false;
				}
				else
				{
					if (oc < te) {
						obuffer[oc++] = (byte)b;
						switch (b) {
							// A literal CR or LF resets the column, so hard line breaks start a
							// new count.
							case MimeCharacterSets.LineFeed:        // 0x0A
							case MimeCharacterSets.CarriageReturn:      // 0x0D
								_column = 0;
								_whitespace = false;
								break;
							default:
								_column++; // When soft break can be used. E2590-21
								_whitespace = MimeCharacterSets.IsSpace(b);
								break;
						}
					} else {
						break;
					}
				}
			}
			icount = bx;
			ocount = oc - ooffset;
		}

		/// <summary>
		/// Returns true for '=' and for bytes outside '!'..'~' that are not space or end of line,
		/// so DEL and bytes of 128 and above are escaped.
		/// </summary>
		private bool ShouldEncode(int b)
		{
			// http://tools.ietf.org/html/rfc2045#section-6.7

			// encodes 127 (DEL)
			if (b == '=') {
				return true;
			} else if (b == '.') {
				return false;
			} else if ('!' <= b && b <= '~')
			{
				return false;
			} else {
				return !MimeCharacterSets.IsSpaceOrEndOfLine(b);
			}
		}

		#endregion
	}
}
