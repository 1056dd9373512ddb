using System;

namespace Serialization.MIME.Exceptions
{
	/// <summary>
	/// Content holds a character its encoding does not allow.
	/// </summary>
	public class MimeCharacterSetException : Exception
	{
		public MimeCharacterSetException(string message) : base(message) { }
	}
}
