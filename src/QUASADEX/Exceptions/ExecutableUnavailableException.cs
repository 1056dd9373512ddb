using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when an executable could not be found or is unavailable.
    /// </summary>
    public class ExecutableUnavailableException : Exception, IGeneralException
    {
        /// <summary>
        /// Covers an executable that cannot be found as well as one that is unavailable.
        /// </summary>
        public ExecutableUnavailableException( string message )
            : base( message )
        {
        }
    }
}
