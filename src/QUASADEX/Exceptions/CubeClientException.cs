using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class CubeClientException : Exception, IGeneralException
    {
        /// <exclude/>
        public CubeClientException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
