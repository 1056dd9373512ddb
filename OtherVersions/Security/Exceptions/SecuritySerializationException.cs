/*
 * Public exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    public class SecuritySerializationException : Exception
    {
        public SecuritySerializationException( string message ) : base(message)
        {
        }
    }
}
