using System;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Implements IGeneralException, unlike the controller exceptions that derive from
    /// ControllerException.
    /// </summary>
    public class ControllerUnavailableException : Exception, IGeneralException
    {
        public ControllerUnavailableException( string message )
            : base( message )
        {
        }

        /// <summary>
        /// Constructs an instance with the type of the controller reference.
        /// </summary>
        /// <param name="argtype">specifies the type of the controller that should have been installed.</param>
        public ControllerUnavailableException( Type argtype )
            : base( "E2051-31: no controller found for command [" + argtype?.Name + "]." )
        {
        }
    }
}
