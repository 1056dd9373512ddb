/*
 * Carries a message and an optional inner exception, which defaults to null, and implements
 * IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ServiceAcquisitionException : Exception, IGeneralException
    {
        public ServiceAcquisitionException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
