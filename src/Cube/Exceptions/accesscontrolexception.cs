using System;

namespace Cube.Exceptions
{
    /* --------------------------------------------------------------------- */
    /// AccessControlException
    ///
    /// <summary>
    /// Permanent error which would probably be handled as "Prohibited" for
    /// an http response.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public class AccessControlException : ProviderException
    {
        /// <summary>
        /// A ProviderException, so callers catching provider errors also receive it.
        /// </summary>
        public AccessControlException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
