using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PackageTemplateNotFoundException : Exception, IGeneralException
    {
        /// <exclude/>
        public PackageTemplateNotFoundException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
