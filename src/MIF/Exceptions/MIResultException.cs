/*
 * Exception carrying only a message. MIResultReader.GetErrors creates one per error message found.
 */
using System;

namespace MIF.Exceptions
{
	public class MIResultException : Exception
	{
		public MIResultException(string message) : base(message)
		{
		}
	}
}
