using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when the server configured limit of open tasks is exceeded.
    /// </summary>
    public class AdapterTasksExceededException : Exception {
        /// <summary>
        /// Only the message is kept, with no limit value attached.
        /// </summary>
        public AdapterTasksExceededException(string message) : base(message) {
        }
    }
}
