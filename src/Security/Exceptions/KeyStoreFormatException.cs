using System;

namespace Security.Exceptions
{
    public class KeyStoreFormatException : Exception
    {
        public KeyStoreFormatException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
