using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when attempting to perform an operation on a node that is inactive,
    /// or when an inactive node is attempting to perform an operation that is
    /// not allowed in an inactive state.
    /// </summary>
    public class NodeInactiveException : Exception
    {
        /// <summary>
        /// The inner exception is optional, for either inactive case.
        /// </summary>
        public NodeInactiveException(string message, Exception inner = null) 
            : base(message, inner)
        {
        }
    }
}
