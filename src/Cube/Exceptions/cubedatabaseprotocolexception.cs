using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error that indicates something wrong while performing DB operations
    /// against the overall catalog.
    /// </summary>
    public class CubeDatabaseProtocolException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeDatabaseProtocolException class
        /// </summary>
        public CubeDatabaseProtocolException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
