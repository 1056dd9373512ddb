using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// General purpose network error not matching more specific error types.
    /// </summary>
    /// <remarks>
    /// If a more meaningful context can be identified, use a more specific
    /// cube error exception type.
    /// </remarks>
    public class CubeNetworkDeliveryException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeNetworkDeliveryException class.
        /// </summary>
        public CubeNetworkDeliveryException(string message)
            : base(message)
        {
        }
    }
}
