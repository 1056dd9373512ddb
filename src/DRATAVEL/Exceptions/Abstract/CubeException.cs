/*
 * Abstract base for exceptions that carry an ErrorStatusCode along with the message and an
 * optional inner exception. Each constructor assigns Code, and those taking no code assign
 * Unspecified; Code has no setter, so it cannot change after construction.
 */
using System;

using DRATAVEL.Data;

namespace DRATAVEL.Exceptions.Abstract
{
    public abstract class CubeException : Exception
    {
        public ErrorStatusCode Code { get; }

        public CubeException(string message)
            : base(message)
        {
            Code = ErrorStatusCode.Unspecified;
        }
        public CubeException(string message, ErrorStatusCode code)
            : base(message)
        {
            Code = code;
        }

        public CubeException(string message, ErrorStatusCode code, Exception inner)
            : base(message, inner)
        {
            Code = code;
        }

        public CubeException(string message, Exception inner)
            : base(message, inner)
        {
            Code = ErrorStatusCode.Unspecified;
        }
    }
}
