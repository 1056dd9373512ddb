using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PackageTemplateMalformedException : Exception, IGeneralException
    {
        /// <exclude/>
        public PackageTemplateMalformedException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
