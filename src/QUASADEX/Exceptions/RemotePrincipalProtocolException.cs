using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class RemotePrincipalProtocolException : Exception
    {
        /// <exclude/>
        public RemotePrincipalProtocolException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
