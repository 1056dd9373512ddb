using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown by the network adapter when it cannot configure the necessary
    /// channels to send or receive some message.
    /// </summary>
    public class NetworkChannelErrorException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkChannelErrorException class.
        /// </summary>
        public NetworkChannelErrorException(string message, Exception inner = null) : base(message, inner)
        {
            // T is set when the exception is constructed, not when it is thrown, and in UTC.
            T = DateTime.UtcNow;
        }

        /// <summary>
        /// Time of error.
        /// </summary>
        public DateTime T { get; }
    }
}
