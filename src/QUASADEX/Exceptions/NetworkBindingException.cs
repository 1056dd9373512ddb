using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class NetworkBindingException : Exception
    {
        /// <exclude />
        public NetworkBindingException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
