/*
 * Message-only exception deriving directly from Exception, not from DomainException.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class DomainStatusException : Exception
    {
        public DomainStatusException( string message )
            : base( message )
        {
        }
    }
}
