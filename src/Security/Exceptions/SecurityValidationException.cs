/*
 * Public exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    public class SecurityValidationException : Exception
    {
        public SecurityValidationException( string message ) : base( message )
        {
        }
    }
}
