using System;
using QUASADEX.Interfaces;
namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ServiceArgumentException : Exception, IGeneralException
    {
        /// <exclude/>
        public ServiceArgumentException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
