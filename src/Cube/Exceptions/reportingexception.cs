using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Generic reporting async error.
    /// </summary>
    public class ReportingException : Exception
    {
        /// <summary>
        /// Creates a new instance of the ReportingException class
        /// </summary>
        public ReportingException(string message) : base(message)
        {
        }
    }
}
