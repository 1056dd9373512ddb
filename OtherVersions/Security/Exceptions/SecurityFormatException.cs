using System;

namespace Security.Exceptions
{
    /// <summary>
    /// Security format exception.
    /// </summary>
    /// <remarks>
    /// SecurityFormat is not aware of the security protocol in use.
    /// Therefore SecurityProtocolException is not available for this error condition.
    /// </remarks>
    internal class SecurityFormatException : Exception
    {
        /// <summary>
        /// Carries only a message, since the format layer has no protocol context to add.
        /// </summary>
        public SecurityFormatException( string message ) : base( message )
        {
        }
    }
}
