/*
 * Carries a message and an optional inner exception; it does not inherit from
 * IdentityOpenException.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class OpenIdentityException : Exception
    {
        public OpenIdentityException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
