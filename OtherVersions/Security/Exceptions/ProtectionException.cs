/*
 * Exception type that passes a message, and an optional inner exception that is null by default,
 * straight to the base Exception constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Security.Exceptions
{
    public class ProtectionException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ProtectionException( string message, Exception inner = null ) : base( message, inner )
        {
        }
    }
}
