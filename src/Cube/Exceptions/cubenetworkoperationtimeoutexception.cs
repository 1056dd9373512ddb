using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Operation timeout specifically for network operation
    /// </summary>
    public class CubeNetworkOperationTimeoutException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeNetworkOperationTimeoutException class.
        /// </summary>
        public CubeNetworkOperationTimeoutException(string message)
            : base(message)
        {
        }
    }
}
