using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ExecutionTargetTerminatedException : Exception, IGeneralException
    {
        /// <exclude/>
        public ExecutionTargetTerminatedException( string message )
            : base( message )
        {
        }
    }
}
