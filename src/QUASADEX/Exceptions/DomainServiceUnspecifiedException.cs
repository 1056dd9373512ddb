/*
 * Message-only exception implementing IGeneralException; it derives from Exception, not from
 * DomainException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class DomainServiceUnspecifiedException : Exception, IGeneralException
    {
        public DomainServiceUnspecifiedException( string message )
            : base( message )
        {
        }
    }
}
