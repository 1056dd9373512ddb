/*
 * Carries a message and an optional inner exception and implements IGeneralException; it does not
 * derive from PublicationException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class PublicationNotFoundException : Exception, IGeneralException
    {
        /// <exclude/>
        public PublicationNotFoundException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
