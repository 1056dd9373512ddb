using System;

namespace Security.Exceptions
{
	/// <summary>
	/// Custom exception that is generated when a method is invoked that will require the constructor of the
	/// class to have a private key.  The private key is always present if the client is running in secure
	/// mode but it is absent in unsecure mode.
	/// </summary>
	public class PrivateKeyRequiredException : Exception
	{
		/// <summary>
		/// The inner exception defaults to null, so a message on its own is enough.
		/// </summary>
		public PrivateKeyRequiredException(string message, Exception inner = null) : base(message, inner)
		{
		}
	}
}
