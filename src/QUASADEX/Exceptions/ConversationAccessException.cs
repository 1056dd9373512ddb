/*
 * Carries only a message and adds nothing to the base Exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class ConversationAccessException : Exception
    {
        public ConversationAccessException( string message )
            : base( message )
        {
        }
    }
}
