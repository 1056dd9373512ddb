/*
 * Derives from Exception rather than CubeException, so it has no Code; it takes a message and
 * optionally an inner exception.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class CubeServerException : Exception
    {
        public CubeServerException(string message)
            : base(message)
        {
        }

        public CubeServerException(string message, Exception inner)
            : base(message, inner) {
        }
    }
}
