using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class RequisiteMissingException : Exception, IGeneralException
    {
        /// <exclude />
        public RequisiteMissingException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
