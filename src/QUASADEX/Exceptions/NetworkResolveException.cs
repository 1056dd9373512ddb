using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class NetworkResolveException : Exception, IGeneralException
    {
        /// <exclude/>
        public NetworkResolveException( string message, Exception inner = null ) : 
            base( message, inner )
        {   
        }
    }
}
