using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    
    /// <exclude/>
    public class CubeNetworkException : Exception
    {
        /// <exclude/>
        public CubeNetworkException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
