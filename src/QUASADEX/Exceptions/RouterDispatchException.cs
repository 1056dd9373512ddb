using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class RouterDispatchException : Exception
    {
        /// <exclude/>
        public RouterDispatchException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
