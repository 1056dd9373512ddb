using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when an operation is attempted while the network is muted
    /// </summary>
    public class AdapterMutedException : Exception
    {
        /// <summary>
        /// Only the message is kept; there is no inner exception.
        /// </summary>
        public AdapterMutedException(string message) : base(message)
        {
        }
    }
}
