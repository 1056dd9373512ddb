using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown by a message descriptor when tries to use a channel that hasn't
    /// been registered by the owner of the descriptor.
    /// </summary>
    public class NetworkAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkAccessException class.
        /// </summary>
        public NetworkAccessException(string message)
            : base(message)
        {
        }
    }
}
