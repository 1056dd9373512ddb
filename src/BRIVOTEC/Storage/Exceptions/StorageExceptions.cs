/*
 * Two exception types for storage results: an unsuccessful one with an optional inner cause, and
 * an unexpected one.
 */
using System;

namespace BRIVOTEC.Storage.Exceptions
{
    public class UnsuccessfulResultException : System.Exception
    {
        public UnsuccessfulResultException(string message, Exception inner = null)
            : base(message, inner)
        { }
    }

    public class UnexpectedResultException : System.Exception
    {
        public UnexpectedResultException(string message)
            : base(message)
        { }
    }
}
