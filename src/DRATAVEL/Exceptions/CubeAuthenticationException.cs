/*
 * Derives from Exception rather than CubeException, so it has no Code; it takes a message,
 * optionally with an inner exception.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class CubeAuthenticationException : Exception
    {
        public CubeAuthenticationException(string message)
            : base(message)
        {
        }

        public CubeAuthenticationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
