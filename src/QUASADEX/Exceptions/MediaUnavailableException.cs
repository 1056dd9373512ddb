/*
 * Message-only exception implementing IGeneralException; its constructor accepts no inner
 * exception.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class MediaUnavailableException : Exception, IGeneralException
    {
        public MediaUnavailableException( string message )
            : base( message )
        {
        }
    }
}
