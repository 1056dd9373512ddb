using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Indicates that a domain service process resolution failed. 
    /// </summary>
    public class DomainServiceResolutionException : DomainException
    {
        /// <summary>
        /// Its base DomainException gives IGeneralException; this constructor leaves the inner
        /// exception null.
        /// </summary>
        public DomainServiceResolutionException( string message )
            : base( message )
        {
        }
    }
}
