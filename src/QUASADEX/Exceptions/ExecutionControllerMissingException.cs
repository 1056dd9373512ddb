using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ExecutionControllerMissingException : Exception
    {
        /// <exclude/>
        public ExecutionControllerMissingException( string message )
            : base( message )
        {
        }
    }
}
