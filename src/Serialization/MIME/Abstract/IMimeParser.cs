namespace Serialization.MIME.Abstract
{
	/// <summary>
	/// Scans input for a structure; on return count is how many bytes were taken, and the result
	/// tells whether the structure was found.
	/// </summary>
	internal interface IMimeParser
	{
		bool Parse(byte[] buffer, int offset, ref int count);
	}
}
