/*
 * Exception type that carries a message and an optional inner exception, which defaults to null.
 */
using System;

namespace Security.Exceptions
{
    public class PrivateKeyRequiredException : Exception
    {
        public PrivateKeyRequiredException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
