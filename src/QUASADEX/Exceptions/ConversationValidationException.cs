using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Specifies that a conversation message could not be validated.
    /// </summary>
    public class ConversationValidationException : Exception, IGeneralException
    {
        /// <summary>
        /// Not a ConversationException subtype, despite its name; it implements IGeneralException
        /// only.
        /// </summary>
        public ConversationValidationException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
