using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PasswordUnavailableException : Exception, IGeneralException
    {
        /// <exclude/>
        public PasswordUnavailableException( string message, Exception innerException )
            : base( message, innerException )
        {
        }
    }
}
