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
    public class CubeNetworkAuthenticationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeNetworkAuthenticationException class.
        /// </summary>
        public CubeNetworkAuthenticationException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
