using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a program attempts to release a domain that is not hosted by the local domain controller.
    /// </summary>
    public class DomainNotHostedException : Exception, IGeneralException
    {
        /// <summary>
        /// Not derived from DomainException; it is meant for release attempts on domains that are
        /// not hosted here.
        /// </summary>
        public DomainNotHostedException( string message ) : 
            base( message )
        {
        }
    }
}
