using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when a network adapter execution is terminating
    /// </summary>
    public class NetworkAdapterTerminatingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkAdapterTerminatingException class.
        /// </summary>
        public NetworkAdapterTerminatingException(string message)
            :base(message)
        {
        }
    }
}
