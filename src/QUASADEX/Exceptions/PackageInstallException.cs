using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PackageInstallException : Exception, IGeneralException
    {
        /// <exclude/>
        public PackageInstallException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
