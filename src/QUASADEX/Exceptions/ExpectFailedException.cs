using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ExpectFailedException : Exception, IGeneralException
    {
        /// <exclude/>
        public ExpectFailedException( string message )
            : base( message )
        {
        }
    }
}
