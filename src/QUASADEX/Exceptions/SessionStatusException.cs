/*
 * Message-only exception, so its InnerException is always null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SessionStatusException : Exception
    {
        public SessionStatusException(string message) : base(message) { }
    }
}
