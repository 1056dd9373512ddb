using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    internal class ServiceConfigurationException : Exception
    {
        /// <exclude />
        public ServiceConfigurationException( string message )
            : base( message )
        {
        }
    }
}
