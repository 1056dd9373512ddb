/*
 * Carries a message and an optional inner exception and derives directly from Exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class PackageFinderException : Exception
    {
        /// <exclude/>
        public PackageFinderException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
