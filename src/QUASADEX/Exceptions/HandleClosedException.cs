using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class HandleClosedException : Exception
    {
        /// <exclude/>
        public HandleClosedException( string message )
            : base( message )
        {
        }
    }
}
