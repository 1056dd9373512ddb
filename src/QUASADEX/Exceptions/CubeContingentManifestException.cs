using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a contingents manifest could not be created.
    /// </summary>
    public class CubeContingentManifestException : Exception, IGeneralException
    {
        /// <summary>
        /// Message only; the failure underneath is not kept as an inner exception.
        /// </summary>
        public CubeContingentManifestException( string message )
            : base( message )
        {
        }
    }
}
