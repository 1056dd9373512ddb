namespace Serialization.MIME
{
	/// <summary>
	/// Reads a part's content from the input into the output, transformed; returns true when the
	/// part's content has ended.
	/// </summary>
	internal interface IMimeReader
	{
		bool Read(byte[] ibuffer, int ioffset, ref int icount, byte[] obuffer, int ooffset, ref int ocount, bool final);
	}
}
