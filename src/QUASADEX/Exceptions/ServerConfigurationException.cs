using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class ServerConfigurationException : Exception, IGeneralException
    {
        /// <exclude />
        public ServerConfigurationException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
