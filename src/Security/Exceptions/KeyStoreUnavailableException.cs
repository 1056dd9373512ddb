/*
 * Exception type whose constructor requires both a message and an inner exception.
 */
using System;

namespace Security.Exceptions
{
    public class KeyStoreUnavailableException : Exception
    {
        public KeyStoreUnavailableException( string message, Exception inner ) : base( message, inner )
        {

        }
    }
}
