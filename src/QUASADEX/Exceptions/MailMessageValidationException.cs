/*
 * Carries a single optional inner cause; unlike MailValidationException, it does not aggregate
 * several errors.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MailMessageValidationException : Exception, IGeneralException
    {
        /// <exclude />
        public MailMessageValidationException( string message, Exception inner = null )
            :base( message, inner )
        {
        }
    }
}
