/*
 * A base exception and a polling subtype, so a handler catching MarkException also catches
 * MarkPollException.
 */
using System;

namespace Cube.Exceptions
{
    public class MarkException : Exception {
        public MarkException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class MarkPollException : MarkException
    {
        public MarkPollException(string message, Exception inner = null) : base(message, inner) { }
    }
}
