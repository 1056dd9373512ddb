using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class RequisiteWaitTimeoutException : Exception
    {
        /// <exclude/>
        public RequisiteWaitTimeoutException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
