/*
 * Public exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    public class SecurityUnsupportedException : Exception
    {
        public SecurityUnsupportedException( string message ) : base( message )
        {
        }
    }
}
