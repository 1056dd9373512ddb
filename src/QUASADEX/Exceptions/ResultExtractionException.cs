using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a result could not be extracted for some reason.
    /// </summary>
    public class ResultExtractionException : Exception
    {
        /// <exclude />
        public  ResultExtractionException( string message)
            :base(message)
        {
        }
    }
}
