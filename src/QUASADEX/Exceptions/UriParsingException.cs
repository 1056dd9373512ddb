/*
 * Message-only exception, so its InnerException is always null.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class UriParsingException : Exception
    {
        public UriParsingException(string message) : base(message) { }
    }
}
