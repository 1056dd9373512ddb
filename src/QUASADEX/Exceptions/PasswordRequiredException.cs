using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class PasswordRequiredException : Exception, IGeneralException
    {

        /// <exclude/>
        public PasswordRequiredException( string message )
            : base( message )
        {
        }
    }
}
