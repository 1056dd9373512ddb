/*
 * Both parameters are required here; the inner exception has no default value.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SessionManagerRemotingException : Exception
    {
        public SessionManagerRemotingException(string message, Exception inner) : base(message, inner) { }
    }
}
