/*
 * Carries a message and an optional inner exception, null by default.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class ShellHandlerException : Exception
    {
        public  ShellHandlerException(string message, Exception inner = null) : base(message, inner) { }
    }
}
