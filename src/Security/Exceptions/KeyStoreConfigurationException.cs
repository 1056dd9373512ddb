using System;

namespace Security.Exceptions
{
    public class KeyStoreConfigurationException : Exception
    {
        public KeyStoreConfigurationException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
