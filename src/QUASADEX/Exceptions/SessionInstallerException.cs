/*
 * Requires both a message and an inner exception argument; the inner has no default.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SessionInstallerException : Exception
    {
        public SessionInstallerException(string message, Exception inner) : base(message, inner) { }
    }
}
