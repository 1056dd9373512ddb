using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// General purpose network error not matching more specific error types.
    /// </summary>
    public class CubeNetworkRouteUnavailableException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeNetworkRouteUnavailableException class.
        /// </summary>
        public CubeNetworkRouteUnavailableException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
