/*
 * Carries a message and an optional inner exception, which defaults to null, and implements no
 * interface.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class NamespaceChecksumException : Exception
    {
        /// <exclude/>
        public NamespaceChecksumException( string message, Exception inner = null )
            : base( message, inner )
        {}
    }
}
