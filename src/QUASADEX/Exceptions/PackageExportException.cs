using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class PackageExportException : Exception
    {
        /// <exclude/>
        public PackageExportException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
