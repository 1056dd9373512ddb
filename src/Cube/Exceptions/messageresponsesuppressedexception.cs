using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown after a message response was suppressed
    /// </summary>
    public class MessageResponseSuppressedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the MessageResponseSuppressedException class.
        /// </summary>
        public MessageResponseSuppressedException(string message)
            :base(message)
        {
        }
    }
}
