using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class RemoteClientException : Exception
    {
        /// <exclude />
        public RemoteClientException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
