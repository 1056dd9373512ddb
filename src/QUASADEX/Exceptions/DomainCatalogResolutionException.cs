/*
 * Message-only exception implementing IGeneralException; it derives from Exception, not from
 * DomainException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class DomainCatalogResolutionException : Exception, IGeneralException
    {
        public DomainCatalogResolutionException( string message )
            : base( message )
        {
        }
    }
}
