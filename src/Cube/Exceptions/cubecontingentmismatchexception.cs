using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// NodeService knowledge of the contingent mismatch between two nodes.
    /// </summary>
    public class CubeContingentMismatchException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeContingentMismatchException class.
        /// </summary>
        public CubeContingentMismatchException(string message) : base(message)
        {
        }
    }
}
