using System;
using Serialization.MIME.Abstract;

namespace Serialization.MIME.Parsers
{
	/// <summary>
	/// BoundaryParser and Transformers, each doing 1-to-1 historical buffer operations, can be
	/// called in any order.
	/// DESTRUCTIVE FUNCTION
	/// </summary>
	internal class ContentReaderWithBoundary : ContentReader, IMimeReader
	{
		private readonly IMimeParsingContext _mpc;

		public ContentReaderWithBoundary(IMimeParsingContext mpc, IMimeTransferEncodingTransform transform)
			: base(transform)
		{
			_mpc							= mpc;
		}

		public bool Read(byte[] ibuffer, int ioffset, ref int icount, byte[] obuffer, int ooffset, ref int ocount, bool final)
		{
			// Parse cuts icount down to the content before any boundary, so the boundary line
			// never reaches the transform.
			bool ret						= Parse(ibuffer, ioffset, ref icount);
			// The input is capped at the output room.
			icount 							= Math.Min(icount, ocount);
			Transform.Transform(ibuffer, ioffset, ref icount, obuffer, ooffset, ref ocount, final);
			return ret;
		}

		protected override bool OnBoundaryFound(string boundary)
		{
			return _mpc.CheckBoundary(boundary, true);
		}
	}
}
