using Cube.Interface;
using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Raised if there is a syntax or internal communication errors when parsing the
    /// synchronization request from the client.
    /// </summary>
    public class SynchronizationException : Exception, IExceptionWithErrorCode
    {
        /// <summary>
        /// Set once in the constructor so callers can branch on the code instead of parsing the
        /// message.
        /// </summary>
        public ErrorCode Code { get; }

        /// <summary>
        /// The inner exception is optional and defaults to null when the error has no underlying
        /// cause.
        /// </summary>
        public SynchronizationException(ErrorCode code, string message, Exception inner = null) : base(message, inner)
        {
            Code = code;
        }
    }
}
