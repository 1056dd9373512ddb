/*
 * Carries a message and an optional inner exception, which defaults to null, and implements
 * IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MailReadingException : Exception, IGeneralException
    {
        /// <exclude />
        public MailReadingException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
