using System;
using Common;

namespace Communication.Server.DIGID.Exceptions
{
    /// <summary>
    /// Error type for open-id operations, with an optional inner cause.
    /// </summary>
    public class OpenIdentityException : Exception
    {
        /// <summary>
        /// Create an oeid authentication error.
        /// </summary>
        public OpenIdentityException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
