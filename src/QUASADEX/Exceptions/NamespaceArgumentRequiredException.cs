/*
 * Carries a message and an optional inner exception and derives directly from Exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class NamespaceArgumentRequiredException : Exception
    {
        public NamespaceArgumentRequiredException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
