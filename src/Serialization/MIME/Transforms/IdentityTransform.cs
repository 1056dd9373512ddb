/*
 * Copies as many bytes as both buffers allow and reports that count.
 */
using System;
using Serialization.MIME;
using Serialization.MIME.Abstract;

namespace Serialization.MIME.Transforms
{
	internal class IdentityTransform : IMimeTransferEncodingTransform
	{
		public void Transform(byte[] ibuffer, int ioffset, ref int icount,
			byte[] obuffer, int ooffset, ref int ocount,
			bool final)
		{
			// With 10 input bytes and room for 4, both counts become 4.
			int count = Math.Min(icount, ocount);
			Array.Copy(ibuffer, ioffset, obuffer, ooffset, count);
			icount = ocount = count;

		}

	}
}
