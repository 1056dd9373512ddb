/*
 * Carries a message and an optional inner exception; unlike MailSendingException, it implements no
 * interface.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class MailSubmissionException : Exception
    {
        /// <exclude/>
        public MailSubmissionException( string message, Exception inner = null )
            :base(message, inner)
        {
        }
    }
}
