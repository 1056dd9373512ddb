/*
 * Requires both a message and an inner exception, both passed unchanged to Exception; implements
 * IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class HostActivationException : Exception, IGeneralException
    {
        public HostActivationException( string message, Exception ex )
            : base( message, ex )
        {
        }
    }
}
