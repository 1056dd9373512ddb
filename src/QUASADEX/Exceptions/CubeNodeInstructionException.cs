using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when instructions were not executed successfully on any given node root in the cube network.
    /// </summary>
    public class CubeNodeInstructionException : Exception
    {
        /// <summary>
        /// Creates an instance with a given error message and and exception thrown while attempting to process instructions or NULL if not exception was
        /// encountered.
        /// </summary>
        /// <param name="message">specifies an error message.</param>
        /// <param name="inner">specifies a throwable exception or NULL.</param>
        public CubeNodeInstructionException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
