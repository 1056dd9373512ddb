using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when a resource is requested that has not been registered.
    /// </summary>
    public class NetworkResourceUnavailableException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkResourceUnavailableException class.
        /// </summary>
        public NetworkResourceUnavailableException(string message)
            : base(message)
        {
        }
    }
}
