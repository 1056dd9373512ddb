/*
 * Plain exception with a message and an optional inner exception, and no error code.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class ContentUnavailableException : Exception
    {
        public ContentUnavailableException(string message, Exception inner = null)
            : base(message, inner) {
        }
    }
}
