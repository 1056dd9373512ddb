using System;

namespace Serialization.MIME.Exceptions
{
	/// <summary>
	/// Content does not follow its content-transfer-encoding.
	/// </summary>
	public class MimeEncodingException : Exception
	{
		public MimeEncodingException(string message) : base(message) { }
	}
}
