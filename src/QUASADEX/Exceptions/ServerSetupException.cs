using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class ServerSetupException : Exception, IGeneralException
    {
        /// <exclude />
        public  ServerSetupException( string message, Exception inner = null )
            :base(message, inner)
        {
        }
    }
}
