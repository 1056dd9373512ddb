/*
 * Wraps an underlying exception with a message, passing both to the base Exception.
 */
using System;


namespace BRIVOTEC.Consensus.Exceptions
{
    internal class DatabaseAccessorException : Exception
    {
        public DatabaseAccessorException(String message, Exception inner)
            : base(message, inner) { }
    }
}
