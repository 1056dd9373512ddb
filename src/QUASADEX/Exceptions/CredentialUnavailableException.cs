/*
 * Carries only a message; its constructor gives no way to attach an inner exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class CredentialUnavailableException : Exception
    {
        public CredentialUnavailableException( string message )
            : base( message )
        {
        }
    }
}
