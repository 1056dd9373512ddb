using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class DnsServerConfigurationException : Exception
    {
        /// <exclude />
        public DnsServerConfigurationException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
