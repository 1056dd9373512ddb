using System;
using QUASADEX.Commands.Errors;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class ServerHandlerException : Exception
    {
        /// <exclude />
        public ServerHandlerException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
