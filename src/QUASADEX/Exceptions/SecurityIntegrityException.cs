/*
 * Message-only exception deriving directly from Exception with no inner cause.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SecurityIntegrityException : Exception
    {
        public SecurityIntegrityException( string message )
            : base( message )
        {
        }
    }
}
