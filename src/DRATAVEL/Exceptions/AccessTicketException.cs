/*
 * Plain exception with a message and an optional inner exception; it has no error code.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class AccessTicketException : Exception
    {
        public AccessTicketException(string message, Exception inner = null)
            : base(message, inner) {
        }
    }
}
