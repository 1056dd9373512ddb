using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Exception indicating a mismatch in data returned from a numbered of
    /// servers.
    /// </summary>
    /// <remarks>
    /// Inheriting from the Exception class is preferable, as we don't care
    /// about the precise type of error.
    /// </remarks>
    public class DataMismatchException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the DataMismatchException class.
        /// </summary>
        public DataMismatchException(string message)
            : base(message)
        {
        }
    }
}
