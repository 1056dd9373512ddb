using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class KeywordArgumentException : Exception
    {
        /// <exclude/>
        public KeywordArgumentException( string message )
            : base( message )
        {
        }
    }
}
