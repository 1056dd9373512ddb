/*
 * Passes the source stream and a new SHA-256 hash object to DigestReadStream.
 */
namespace Security.Streams
{
	public class SHA256DigestReadStream : DigestReadStream
	{
		public SHA256DigestReadStream(System.IO.Stream source)
			: base(source, System.Security.Cryptography.SHA256.Create())
		{
		}
	}
}
