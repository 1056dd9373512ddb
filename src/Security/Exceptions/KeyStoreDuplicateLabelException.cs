using System;

namespace Security.Exceptions
{
    public class KeyStoreDuplicateLabelException : Exception
    {
        public KeyStoreDuplicateLabelException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
