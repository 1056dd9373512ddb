/*
 * Takes a required message and inner exception, and implements IGeneralException alongside
 * Exception.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class SessionStartException : Exception, IGeneralException
    {
        public SessionStartException(string message, Exception innerException): base(message, innerException)			
		{ }
    }
}
