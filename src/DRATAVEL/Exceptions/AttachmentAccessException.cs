/*
 * Plain exception, built empty or from a message; it takes no inner exception and has no error
 * code.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class AttachmentAccessException : Exception
    {
        public AttachmentAccessException()
        {
        }

        public AttachmentAccessException(string message)
            : base(message)
        {
        }
    }
}
