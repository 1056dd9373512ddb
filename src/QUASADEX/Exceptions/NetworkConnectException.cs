using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class NetworkConnectException : Exception
    {
        /// <exclude/>
        public NetworkConnectException( string message, Exception error = null ) : 
            base( message, error )
        {
        }
    }
}
