/*
 * Message-only exception; it does not derive from PublicationException, so handlers for that base
 * miss it.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class PublicationAttributeMissingException : Exception
    {
        /// <exclude/>
        public PublicationAttributeMissingException( string message )
            : base( message )
        {
        }
    }
}
