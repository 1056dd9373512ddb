using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Configuration error preventing operation
    /// </summary>
    public class CubeRestConfigurationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeRestConfigurationException
        /// </summary>
        public CubeRestConfigurationException(string message)
            : base(message)
        {
        }
    }
}
