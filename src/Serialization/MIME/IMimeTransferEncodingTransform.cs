namespace Serialization.MIME
{
	/// <summary>
	/// Turns bytes of one content-transfer-encoding into another. On return icount holds the bytes
	/// consumed and ocount the bytes written; final tells that no more input follows.
	/// </summary>
	internal interface IMimeTransferEncodingTransform
	{
		void Transform(byte[] ibuffer, int ioffset, ref int icount,
			byte[] obuffer, int ooffset, ref int ocount,
			bool final);
	}
}
