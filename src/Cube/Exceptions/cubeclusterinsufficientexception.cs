using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error that indicates there are insufficient known storage node 
    /// to service the current request.
    /// </summary>
    public class CubeClusterInsufficientException: Exception
    {
        /// <summary>
        /// Inner exception optional; raised when the known storage nodes are too few.
        /// </summary>
        public CubeClusterInsufficientException(string message, Exception inner = null) : base(message, inner)
        {

        }
    }
}
