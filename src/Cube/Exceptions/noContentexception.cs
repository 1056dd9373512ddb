using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Catalog entry exists, however, no content was recovered.
    /// </summary>
    public class NoContentException : ProviderException
    {
        /// <summary>
        /// Creates a new instance of the NoContentException class.
        /// </summary>
        public NoContentException() : this(null)
        {
        }

        /// <summary>
        /// Uses a fixed message; the parameterless form passes a null inner exception.
        /// </summary>
        public NoContentException(Exception inner) : base("E2077-32: no content available for the specified key.", inner)
        {

        }
    }
}
