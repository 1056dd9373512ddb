using System;
namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a package could not be loaded or processed successfully.
    /// </summary>
    public class PackageLoadingException : Exception
    {
        /// <exclude/>
        public PackageLoadingException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
