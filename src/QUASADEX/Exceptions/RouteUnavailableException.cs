using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class RouteUnavailableException : Exception
    {
        /// <exclude/>
        public RouteUnavailableException( string message ) 
            : base( message )
        {
        }
    }
}
