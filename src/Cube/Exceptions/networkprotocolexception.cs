using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Might in the future be defined in terms of specific network protocol
    /// errors. et's use this instead of InvalidWireProtocolException.
    /// </summary>
    public class NetworkProtocolException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkProtocolException class.
        /// </summary>
        public NetworkProtocolException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
