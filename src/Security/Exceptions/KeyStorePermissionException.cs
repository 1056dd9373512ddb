using System;

namespace Security.Exceptions
{
    public class KeyStorePermissionException : Exception
    {
        public KeyStorePermissionException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
