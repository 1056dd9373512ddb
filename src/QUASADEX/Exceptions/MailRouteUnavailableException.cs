/*
 * Carries a message and an optional inner exception and implements IGeneralException;
 * RouteUnavailableException, by contrast, takes only a message.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MailRouteUnavailableException : Exception, IGeneralException
    {
        /// <exclude/>
        public MailRouteUnavailableException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
