/*
 * Forwards every constructor to ErrorInfoException: the message-only and message-and-exception
 * forms leave Errors empty, while the ErrorInfo form copies the given infos into Errors, or an
 * empty array when null; Info stays null in all three.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Errors;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class RemoteInvocationException : ErrorInfoException
    {
        /// <exclude />
        public RemoteInvocationException( string message )
            : base( message )
        {
        }

        /// <exclude />
        public RemoteInvocationException( string message, Exception ex )
            : base( message, ex )
        {
        }

        /// <exclude />
        public RemoteInvocationException( string message, IEnumerable<ErrorInfo> errorinfo )
            : base( message, errorinfo )
        {
        }
    }
}
