using System;

namespace Security.Exceptions
{
    public class KeyStoreLabelException : Exception
    {
        public KeyStoreLabelException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
