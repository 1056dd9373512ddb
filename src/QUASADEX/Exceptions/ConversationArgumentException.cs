/*
 * Derives from ConversationException, so handlers catching that base also catch it; the inner
 * exception is optional.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ConversationArgumentException : ConversationException, IGeneralException
    {
        public ConversationArgumentException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
