/*
 * Message-only exception, so its InnerException is always null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SessionExpiredException : Exception
    {
        public SessionExpiredException(string message)
            : base(message)
        { }
    }
}
