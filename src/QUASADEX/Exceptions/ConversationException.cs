/*
 * Base for the conversation argument, element validation and namespace exceptions; inner defaults
 * to null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class ConversationException : Exception
    {
        public ConversationException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
