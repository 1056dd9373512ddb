/*
 * Raised when handling a decoded handshake message fails, wrapping the cause.
 */
using System;

namespace Security.P5191
{
	public class P5191Exception : Exception
	{
		public P5191Exception() : base() { }
		public P5191Exception(string? message, Exception? innerException) : base(message, innerException) { }
	}
}
