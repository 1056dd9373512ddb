using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error indicating a problem detected by an ACID-compliant DBMS.
    /// </summary>
    public class CubeDatabaseConsistencyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CubeDatabaseConsistencyException class.
        /// </summary>
        public CubeDatabaseConsistencyException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
