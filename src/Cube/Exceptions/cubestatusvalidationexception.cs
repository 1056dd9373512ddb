using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Error that indicates a problem validating the response from the 
    /// status server.
    /// </summary>
    public class CubeStatusValidationException : Exception
    {
        /// <summary>
        /// Only the message is kept; no inner exception is kept.
        /// </summary>
        public CubeStatusValidationException(string message) 
            : base(message)
        {            
        }        
    }
}
