using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Base type for general consensus protocol errors.
    /// </summary>
    public class CubeConsensusException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeConsensusException class.
        /// </summary>
        public CubeConsensusException(string message)
            : base(message)
        {
        }
    }
}
