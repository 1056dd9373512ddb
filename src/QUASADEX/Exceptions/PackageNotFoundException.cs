using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PackageNotFoundException : Exception, IGeneralException
    {
        /// <exclude/>
        public PackageNotFoundException( string message ) :
            base( message )
        {
        }
    }
}
