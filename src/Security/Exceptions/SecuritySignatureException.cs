/*
 * Internal exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    internal class SecuritySignatureException : Exception
    {
        public SecuritySignatureException( string message ) : base( message )
        {
        }
    }
}
