/*
 * Exception with a parameterless constructor and one that takes a message and an inner exception.
 */
using System;

namespace MIF.Exceptions
{
	public class MIContentSerializationException : Exception
	{
		public MIContentSerializationException() : base()
		{
		}

		public MIContentSerializationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
