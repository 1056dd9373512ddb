/*
 * Derives from Exception rather than TrustException, so a catch for TrustException does not catch
 * it.
 */
using System;

namespace QUASADEX.Exceptions
{
	public class TrustListNotAcceptedException : Exception
	{
		public TrustListNotAcceptedException(
			string message,
			Exception inner = null)
			: base(message, inner)
		{ }
	}
}
