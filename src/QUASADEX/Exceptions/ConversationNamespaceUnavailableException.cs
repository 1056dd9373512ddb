using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a message has been created from a topic that does not belong to the author's conversation namespace.
    /// </summary>
    public class ConversationNamespaceUnavailableException : ConversationException
    {
        /// <summary>
        /// Shares the ConversationException base, but unlike its siblings it does not implement
        /// IGeneralException.
        /// </summary>
        public ConversationNamespaceUnavailableException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
