using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a validation error has been encountered in a conversation message.
    /// </summary>
    public class ConversationElementValidationException : ConversationException, IGeneralException
    {
        /// <summary>
        /// Reports a validation failure of one element, as a ConversationException; inner is
        /// optional.
        /// </summary>
        public ConversationElementValidationException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
