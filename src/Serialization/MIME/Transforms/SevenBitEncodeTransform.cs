/*
 * Copies bytes unchanged for 7bit transfer encoding, throwing MimeCharacterSetException at the
 * first byte IsSevenBitCharacter rejects; copying stops when either buffer is exhausted.
 */
using Serialization.MIME;
using Serialization.MIME.Exceptions;

namespace Serialization.MIME.Transforms
{
	internal class SevenBitEncodeTransform : IMimeTransferEncodingTransform
	{
		public void Transform(byte[] ibuffer, int i0, ref int icount,
			byte[] obuffer, int o0, ref int ocount,
			bool final)
		{
			int icx = 0;
			int ocx = 0;

			while (icx < icount && ocx < ocount) {
				byte c = ibuffer[i0 + icx];
				if (!MimeCharacterSets.IsSevenBitCharacter(c)) {
					throw new MimeCharacterSetException("[" + this + "] unexpected character " + c.ToString("X2") + ".");
				}
				obuffer[o0 + ocx++] = c;
				icx++;
			}
			// Equal counts are returned, so any unread input starts at icount.
			icount = icx;
			ocount = ocx;
		}

	}
}
