/*
 * Carries a message and an optional inner exception, which defaults to null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class PackageBuilderException : Exception
    {
        public PackageBuilderException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
