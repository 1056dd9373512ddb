using System;
namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a program needed network connections but the network connection could not be established.
    /// </summary>
    public class NetworkUnavailableException : Exception
    {
        /// <summary>
        /// Carries only a message and no inner exception.
        /// </summary>
        public NetworkUnavailableException( string message )
            : base( message )
        {
        }
    }
}
