/*
 * Exception whose inner exception argument is optional and defaults to null.
 */
using System;

namespace MIF.Exceptions
{
	public class MIFrameSerializationException : Exception
	{
		public MIFrameSerializationException(string message, Exception inner=null) : base(message, inner)
		{
		}
	}
}
