/*
 * CubeException subtype with a message and an optional inner exception; its Code is always
 * Unspecified.
 */
using System;

using DRATAVEL.Exceptions.Abstract;

namespace DRATAVEL.Exceptions
{
    public class CubeConfigurationException : CubeException
    {
        public CubeConfigurationException(string message, Exception inner = null)
            : base(message, inner) {
        }
    }
}
