/*
 * CubeException subtype with a message and an optional inner exception; its Code stays
 * Unspecified.
 */
using System;

using DRATAVEL.Exceptions.Abstract;

namespace DRATAVEL.Exceptions
{
    public class CubeAccessException : CubeException
    {
        public CubeAccessException(string message, Exception inner = null)
            : base(message, inner) {
        }
    }
}
