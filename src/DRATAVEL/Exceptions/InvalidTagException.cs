/*
 * Plain exception type whose only constructor takes a message.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class InvalidTagException : Exception
    {
        public InvalidTagException(string message)
            : base(message)
        {

        }
    }
}
