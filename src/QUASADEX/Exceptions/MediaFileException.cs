using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class MediaFileException : Exception
    {
        /// <exclude />
        public MediaFileException( string message )
            : base( message )
        {
        }
    }
}
