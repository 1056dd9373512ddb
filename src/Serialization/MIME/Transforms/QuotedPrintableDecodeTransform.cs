/*
 * Decodes quoted-printable text one buffer at a time, keeping its state in fields so that an
 * escape split across calls resumes where it stopped. Literal bytes pass through, "=" plus two hex
 * digits becomes one byte, and "=" CRLF soft breaks are dropped. After "=" CR without LF, both are
 * dropped and the next byte is kept. A bad escape throws MimeEncodingException.
 */
using Serialization.MIME;
using Serialization.MIME.Abstract;
using Serialization.MIME.Exceptions;

namespace Serialization.MIME.Transforms
{
	/// <summary>
	/// Quoted-Printable Decoder
	/// Fundamentals: http://www.ietf.org/rfc/rfc2045.txt
	/// Defaults: http://www.ietf.org/rfc/rfc2049.txt
	/// Soft line breaks: (ASCII equal to) "=" CRLF
	/// Special chars: "=hexadecimal"
	/// </summary>
	internal class QuotedPrintableDecodeTransform : IMimeTransferEncodingTransform
	{
		/// <summary>
		/// 0 is literal, 1 after '=', 2 after one hex digit, and 7 after '=' CR; 3 and 8 mark a
		/// finished escape or soft break and go back to 0 in the same step.
		/// </summary>
		private int _state = 0;
		private int _value = 0;

		public void Transform(
			byte[] ibuffer, int ioffset, ref int icount,
			byte[] obuffer, int ooffset, ref int ocount,
			bool final)
		{
			int icx;
			int ocx;
			int b = 0;
			int n;

			icx = ocx = 0;

			while (icx < icount && ocx < ocount) {
				b = ibuffer[ioffset + icx];
				switch (_state) {
					case 0:
						if (b == '=') {
							_state = 1;
						}
						break;
					case 1:
						n = MimeCharacterSets.HexIndex(b);
						if (0 <= n) {
							_state = 2;
							_value = n;
						} else if (b == MimeCharacterSets.CarriageReturn) {
							_state = 7;
						} else {
							throw new MimeEncodingException("E2590-16: [" + this + "] unexpected character code " + b + ".");
						}
						break;
					case 2:
						n = MimeCharacterSets.HexIndex(b);
						if (0 <= n) {
							_state = 3;
							_value = (_value << 4) + n;
						} else {
							throw new MimeEncodingException("E2590-15: [" + this + "] unexpected character code " + b + ".");
						}
						break;
					case 7:
						if (b == MimeCharacterSets.LineFeed) {
							_state = 8;
						} else {
							_state = 0;
						}
						break;
				}
				if (_state == 0) {
					obuffer[ooffset + ocx++] = (byte)b;
				} else if (_state == 3) {
					obuffer[ooffset + ocx++] = (byte)_value;
					_state = 0;
				} else if (_state == 8) {
					_state = 0;
				}
				icx++;
			}
			icount = icx;
			ocount = ocx;
		}

	}

}
