using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Internal exception occuring during congregation phase.
    /// </summary>
    public class CubeConsensusCongregationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeConsensusCongregationException class.
        /// </summary>
        public CubeConsensusCongregationException(string message)
            : base(message)
        {
        }
    }
}
