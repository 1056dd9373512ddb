using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Used by the SessionKeyReceiver to indicate that an authentication is required
    /// to validate a session key and provide a reason for that.
    /// </summary>
    public class AuthenticationRequiredException : Exception
    {
        /// <summary>
        /// The message carries the reason authentication is needed.
        /// </summary>
        public AuthenticationRequiredException(string message) : base(message)
        {
        }
    }
}
