using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Indicates that a process has been terminated.
    /// </summary>
    public class InterchangeException : Exception, IGeneralException
    {
        #region construction
        /// <summary>
        /// Constructs a new instance of the InterchangeException class.
        /// </summary>
        /// <param name="message">specifies the error message of the interchange error.</param>
        public InterchangeException( string message ) : 
            base( message )
        {
        }

        #endregion
    }
}
