/*
 * Passes the destination, which may be null, and a new SHA-256 hash object to DigestWriteStream.
 */
namespace Security.Streams
{
	public class SHA256DigestWriteStream : DigestWriteStream
	{
		public SHA256DigestWriteStream(System.IO.Stream destination = null)
			: base(destination, System.Security.Cryptography.SHA256.Create())
		{
		}
	}
}
