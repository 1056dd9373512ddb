namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a domain control service could not be contacted and a service channel is required.
    /// </summary>
    public class DomainServiceUnavailableException : DomainException
    {
        /// <summary>
        /// Through DomainException it is an IGeneralException, and it carries no inner exception.
        /// </summary>
        public DomainServiceUnavailableException( string message )
            : base( message )
        {
        }
    }
}
