using Cube.Interface;
using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Thrown when authentication is required for an operation to proceed;
    /// can be extended and leveraged for determination of exact errors.
    /// </summary>
    public class ProviderAuthenticationException : ProviderException
    {
        /// <summary>
        /// Base for CubeRestAuthenticationException; the inner exception is optional.
        /// </summary>
        public ProviderAuthenticationException(string message, Exception ex = null)
            : base(message, ex)
        {

        }
    }
}
