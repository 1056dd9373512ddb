using System;

namespace BRIVOTEC.Security.Exceptions
{
    /// <summary>
    /// Provides an exception about the creation and inspection of an access ticket.
    /// </summary>
    public class AccessTicketException :
        Exception
    {
        /// <summary>
        /// The inner exception is optional and defaults to null.
        /// </summary>
        public AccessTicketException(string message, Exception inner=null) :
            base(message, inner)
        {
        }
    }
}
