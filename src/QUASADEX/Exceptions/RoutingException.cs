using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when content could not be routed successfully.
    /// </summary>
    public class RoutingException : Exception
    {
        /// <exclude/>
        public RoutingException( string message ) : 
            base( message )
        {
        }
    }
}
