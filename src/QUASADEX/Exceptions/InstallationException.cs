using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Indicates that a spaces install failed and provides error message. 
    /// </summary>
    public class InstallationException : Exception, IGeneralException
    {
        #region construction
        /// <summary>
        /// Constructs a new instance of the InstallationException class.
        /// </summary>
        /// <param name="message">specifies the error message of the installation error.</param>
        /// <param name="inner">holds the next exception in the exception chain.</param>
        public InstallationException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
        #endregion
    }
}
