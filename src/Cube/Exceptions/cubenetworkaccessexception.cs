using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Network access error
    /// </summary>
    public class CubeNetworkAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeNetworkAccessException class.
        /// </summary>
        public CubeNetworkAccessException(string message, Exception inner = null)
            : base(message, inner)
        { }
    }
}
