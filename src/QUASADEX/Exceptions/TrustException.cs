/*
 * Base for the trust exceptions here. It offers a message-only constructor and a
 * message-plus-inner constructor, and implements IGeneralException.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
	public class TrustException : Exception, IGeneralException
	{
		public TrustException(string message)
			: base(message)
		{ }

		public TrustException(string message, Exception inner)
			: base(message, inner)
		{ }
	}
}
