using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Indicates that the conversion is not allowed.
    /// </summary>
    public class ConversionException : Exception,
                                       IGeneralException
    {
        /// <summary>
        /// Constructs a new instance of the ConversionException class.
        /// </summary>
        /// <param name="message">specifies the error message of the conversion error.</param>
        /// <param name="inner">holds the next exception in the exception chain.</param>
        public ConversionException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
