/*
 * Message-only exception that derives directly from Exception and takes no inner exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class IdentifierSuffixException : Exception
    {
        public IdentifierSuffixException( string message )
            :base(message)
        {
        }
    }
}
