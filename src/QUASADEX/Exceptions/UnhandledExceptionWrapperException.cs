/*
 * Requires an inner exception and keeps it as InnerException under the given message.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class UnhandledExceptionWrapperException : Exception
    {
        public UnhandledExceptionWrapperException(string message, Exception inner) : base(message, inner) { }
    }
}
