/*
 * Requires both a message and an inner exception, and also implements IGeneralException.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ThrowException : Exception, IGeneralException
    {
		public ThrowException(string message, Exception inner) : base(message, inner) { }
    }
}
