using Serialization.MIME;
using Serialization.MIME.Transforms;

namespace Serialization.MIME.Parsers
{
	/// <summary>
	/// Read Content and really convert it.
	/// The conversion is DESTRUCTIVE FUNCTION
	/// </summary>
	internal class SimpleContentReader : ContentReader, IMimeReader
	{
		public SimpleContentReader(IMimeTransferEncodingTransform transform)
			: base(transform)
		{
		}

		public bool Read(byte[] ibuffer, int ioffset, ref int icount, byte[] obuffer, int ooffset, ref int ocount, bool final)
		{
			Transform.Transform(ibuffer, ioffset, ref icount, obuffer, ooffset, ref ocount, final);
			// Signals the end only when the last call produced no output.
			return (final && ocount == 0);
		}
	}
}
