/*
 * Carries a message and an optional inner exception; it does not derive from PublicationException,
 * so handlers for that base miss it.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class PublicationLoadingException : Exception
    {
        /// <exclude/>
        public PublicationLoadingException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
