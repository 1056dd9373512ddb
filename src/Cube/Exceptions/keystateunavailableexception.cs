using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Exception that state that we're certain that an account key cannot
    /// be read or modified by an active node.
    /// </summary>
    public class KeyStateUnavailableException : Exception
    {
        /// <summary>
        /// The inner exception is optional, so the original cause can be kept.
        /// </summary>
        public KeyStateUnavailableException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
