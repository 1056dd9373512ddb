using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Exception thrown for node status state diagram violation
    /// </summary>
    public class NodeStatusException : Exception
    {
        /// <summary>
        /// Only the message is kept, with no inner exception.
        /// </summary>
        public NodeStatusException(string message) : base(message)
        {
        }
    }
}
