/*
 * Requires both a message and an inner exception; derives from Exception and implements no
 * interface.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class SecurityRemotingException : Exception
    {
        /// <exclude/>
        public SecurityRemotingException( string message, Exception innerException )
            : base( message, innerException )
        {
        }
    }
}
