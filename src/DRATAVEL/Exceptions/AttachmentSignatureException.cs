/*
 * Plain exception type whose only constructor takes a message.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class AttachmentSignatureException : Exception
    {
        public AttachmentSignatureException(string message)
            : base(message)
        {
        }
    }
}
