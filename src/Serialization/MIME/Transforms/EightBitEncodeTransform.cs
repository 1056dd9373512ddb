/*
 * Copies bytes unchanged for 8bit transfer encoding but throws MimeCharacterSetException on a NUL
 * byte; copying stops when either input or output room runs out.
 */
using Serialization.MIME;
using Serialization.MIME.Exceptions;

namespace Serialization.MIME.Transforms
{
	internal class EightBitEncodeTransform : IMimeTransferEncodingTransform
	{
		public void Transform(byte[] ibuffer,  	int i0, ref int icount, 
												byte[] obuffer,	int o0, ref int ocount, 
												bool final)
		{
			int icx = 0;
			int ocx = 0;

			while (icx < icount && ocx < ocount) {
				byte c = ibuffer[i0 + icx];
				// RFC 2045 8bit data: any octet but NUL.
				if (c == 0) {
					throw new MimeCharacterSetException("[" + this + "] unexpected character " + c.ToString("X2") + ".");
				}
				obuffer[o0 + ocx++] = c;
				icx++;
			}
			// Both counts come back equal, telling the caller how much was used.
			icount = icx;
			ocount = ocx;
		}
	}
}
