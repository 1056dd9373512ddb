using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when verification is required but no challenge is
    /// supplied following a session key slot.
    /// </summary>
    public class NetworkRejectedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the NetworkRejectedException class.
        /// </summary>
        public NetworkRejectedException(string message)
            : base(message)
        {
        }
    }
}
