using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class NetworkAccessDeniedException : Exception, IGeneralException
    {
        /// <exclude/>
        public NetworkAccessDeniedException( string message ) :
            base( message )
        {
        }
    }
}
