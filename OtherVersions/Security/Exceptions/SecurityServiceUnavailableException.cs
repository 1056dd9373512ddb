/*
 * Public exception type that carries only a message and no inner exception, passed unchanged.
 */
using System;

namespace Security.Exceptions
{
    public class SecurityServiceUnavailableException : Exception
    {
        public SecurityServiceUnavailableException( string message ) : base( message )
        {
        }
    }
}
