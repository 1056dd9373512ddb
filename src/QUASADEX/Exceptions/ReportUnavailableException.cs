/*
 * Message-only exception implementing IGeneralException; its constructor accepts no inner
 * exception.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ReportUnavailableException : Exception, IGeneralException
    {
        public ReportUnavailableException( string message ) :
            base( message )
        {
        }
    }
}
