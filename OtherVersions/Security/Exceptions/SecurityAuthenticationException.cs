/*
 * Internal exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    internal class SecurityAuthenticationException : Exception
    {
        public SecurityAuthenticationException( string message ) : base( message )
        {
        }
    }
}
