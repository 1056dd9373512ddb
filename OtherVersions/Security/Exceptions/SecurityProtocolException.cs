/*
 * Public exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    public class SecurityProtocolException : Exception
    {
        public SecurityProtocolException( string message ) : base(message)
        {
        }
    }
}
