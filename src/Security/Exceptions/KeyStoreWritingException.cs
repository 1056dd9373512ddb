/*
 * Exception type with a message and an inner exception that defaults to null.
 */
using System;

namespace Security.Exceptions
{
    public class KeyStoreWritingException : Exception
    {
        public KeyStoreWritingException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
