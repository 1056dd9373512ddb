/*
 * Internal exception type that carries only a message and no inner exception.
 */
using System;

namespace Security.Exceptions
{
    internal class KeyStorePrivateKeyException : Exception
    {
        public KeyStorePrivateKeyException(string message) : base( message )
        {

        }
    }
}
