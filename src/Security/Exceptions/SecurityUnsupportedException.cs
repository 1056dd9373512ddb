using System;

namespace Security.Exceptions
{
    // throw when attemping something unsupported.
    public class SecurityUnsupportedException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception.
        /// </summary>
        public SecurityUnsupportedException(String message) : base(message)
        {
        }
    }
}
