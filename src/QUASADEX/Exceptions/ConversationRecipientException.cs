using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a recipient was not properly bound to a conversation message.
    /// </summary>
    public class ConversationRecipientException : Exception
    {
        /// <summary>
        /// Derives straight from Exception, so a handler for ConversationException will not catch
        /// it.
        /// </summary>
        public ConversationRecipientException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
