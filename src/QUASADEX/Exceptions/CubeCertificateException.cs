/*
 * Carries only a message; the constructor takes no inner exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    public class CubeCertificateException : Exception
    {
        public CubeCertificateException( string message ) : base( message )
        {
        }
    }
}
