using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error preventing URI from being constructed or used
    /// </summary>
    public class CubeUriException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeUriException class.
        /// </summary>
        public CubeUriException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
